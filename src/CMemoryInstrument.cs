/*
 * Keeps one octave of note sounds in memory and plays them in turn across a fixed set of note
 * slots. When the octave changes, SetOctave reads fourteen wav files from that octave's folder.
 * SetSound reloads the current octave from a new path. PlayNote wraps the cached bytes in a stream
 * and hands it to the next slot.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SimplePiano
{
    public class CMemoryInstrument : CInstrumentOld
    {
        private List<byte[]> mNotesData = new List<byte[]>();

        public CMemoryInstrument(String SoundPath, int PolyphonyCount) : base(SoundPath, PolyphonyCount)
        {
        }

        protected override void SetOctave(int Octave)
        {
            if (Octave != mCurrentOctave)
            {
                mCurrentOctave = Octave;
                mNotesData.Clear();
                // Reads 1.wav through 14.wav, so list index i-1 holds note i, which is what
                // PlayNote relies on.
                for (int i = 1; i < 15; i++)
                {
                    BinaryReader wavReader = new BinaryReader(File.OpenRead(mSoundPath + "\\" + mCurrentOctave.ToString() + "\\" + i.ToString() + ".wav"));
                    byte[] noteData = wavReader.ReadBytes((int)wavReader.BaseStream.Length);
                    mNotesData.Add(noteData);
                    wavReader.Close();
                }
            }
        }

        protected override void SetSound(string SoundPath)
        {
            mSoundPath = SoundPath;
            // SetOctave loads only a new octave, so the current one is forgotten first.
            int Octave = mCurrentOctave;
            mCurrentOctave = -1;
            SetOctave(Octave);
        }

        public override int PlayNote(int Note)
        {
            // Note 1 maps to mNotesData[0], so Note must be 1 to 14 or the indexer throws.
            MemoryStream noteWav = new MemoryStream(mNotesData[Note - 1]);
            mNotes[mPolyphonyIndex].Stream = noteWav;
            mNotes[mPolyphonyIndex].Play();
            mPolyphonyIndex++;
            // Wraps the slot index: with mPolyphonyCount 4, slot 3 is followed by slot 0, which
            // reuses the oldest slot.
            mPolyphonyIndex %= mPolyphonyCount;
            return -1;
        }
    }
}
