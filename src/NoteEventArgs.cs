/*
 * Carries one note event's note, octave and finger to NoteStart and NoteEnd handlers; the values
 * are set once in the constructor and only read after.
 */
using System;

namespace SimplePiano
{
    public class NoteEventArgs : EventArgs
    {
        private int mNote;
        public int Note
        {
            get { return mNote; }
        }

        private int mOctave;
        public int Octave
        {
            get { return mOctave; }
        }

        private int mFinger;
        public int Finger
        {
            get { return mFinger; }
        }

        public NoteEventArgs(int Note, int Octave, int Finger)
        {
            mNote = Note;
            mOctave = Octave;
            mFinger = Finger;
        }
    }
}
