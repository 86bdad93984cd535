/*
 * Plays notes from a folder of wave files listed in a Sound.lst file, using a fixed ring of
 * voices. CInstrument loads the list into CSoundData, which maps octave and note numbers to
 * CNoteData entries. PlayNote looks up the entry for the current octave and hands it to the next
 * CSoundPlayer in round-robin order, returning that voice's index so StopNote can silence it
 * later. Each CSoundPlayer plays on its own thread: a first sound, then optional repeats of a loop
 * sound. The constructor runs SetSound, SetOctave and SetPolyphony first, because PlayNote relies
 * on both the loaded data and the voice array.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.IO;
using System.Threading;

namespace SimplePiano
{
    #region LED type
    /// <summary>
    /// Values are explicit, so Green is 0, Vibration 1 and Orange 2 whatever the declaration order.
    /// </summary>
    public enum enmLedType
    {
        Vibration = 1,
        Green = 0,
        Orange = 2
    }
    #endregion

    #region Notification Led settings
    internal struct NLED_SETTINGS_INFO
    {
        public int LedNum;
        public int OffOnBlink;
        public int TotalCycleTime;
        public int OnTime;
        public int OffTime;
        public int MetaCycleOn;
        public int MetaCycleOff; 
    }
    #endregion

    public class CInstrument : IDisposable
    {
        /// <summary>
        /// Created on the first SetSound and reloaded in place when the path changes; the
        /// CurrentSound getter reads its Path.
        /// </summary>
        private CSoundData mSoundData;

        /// <summary>
        /// Starts at -1 and the constructor sets it to 2. There is no range check: an octave
        /// missing from the list makes GetNoteData return null, and the note is skipped.
        /// </summary>
        private int mCurrentOctave = -1;
        public int CurrentOctave
        {
            get { return mCurrentOctave; }
            set { SetOctave(value); }
        }

        public virtual string CurrentSound
        {
            get { return mSoundData.Path; }
            set { SetSound(value); }
        }

        /// <summary>
        /// Both start at -1, so the first SetPolyphony sees a changed count and builds the voices.
        /// mPolyphonyIndex is the next voice to use and stays in 0..count-1 through the modulo in
        /// PlayNote.
        /// </summary>
        private int mPolyphonyCount = -1;
        private int mPolyphonyIndex = -1;
        public int Polyphony
        {
            get { return mPolyphonyCount; }
            set { SetPolyphony(value); }
        }

        private CSoundPlayer[] mNotes;

        public CInstrument(string SoundPath,  int PolyphonyCount)
        {
            SetSound(SoundPath);
            SetOctave(2);
            SetPolyphony(PolyphonyCount);
        }

        public int PlayNote(int Note, int Octave)
        {
            SetOctave(Octave);
            return PlayNote(Note);
        }

        /// <summary>
        /// Uses the voice at mPolyphonyIndex even when the note is missing: a null lookup makes
        /// Play return early, yet the index still advances. With Polyphony 3 and the index at 2,
        /// the note plays on voice 2, the index becomes (2+1)%3 = 0, and 2 is returned. The call
        /// blocks for the note's MinimumLength milliseconds inside CSoundPlayer.Play.
        /// </summary>
        public int PlayNote(int Note)
        {
            int Result = mPolyphonyIndex;

            CNoteData data = mSoundData.GetNoteData(mCurrentOctave, Note);

            mNotes[mPolyphonyIndex].Play(data);

            mPolyphonyIndex++;
            mPolyphonyIndex %= mPolyphonyCount;

            return Result;
        }

        /// <summary>
        /// Index is a value returned by PlayNote, and -1 is ignored. If a later PlayNote has reused
        /// that voice, the newer note is the one stopped.
        /// </summary>
        public void StopNote(int Index)
        {
            if (Index != -1)
            {
                mNotes[Index].Stop();
            }
        }

        protected void SetOctave(int Octave)
        {
            mCurrentOctave = Octave;
        }

        /// <summary>
        /// The first call loads the list. Later calls reread it only when the path differs, so
        /// setting the same path again does not pick up changes made on disk.
        /// </summary>
        protected void SetSound(string SoundPath)
        {
            if (mSoundData == null)
            {
                mSoundData = new CSoundData(SoundPath);
            }
            else if (SoundPath != mSoundData.Path)
            {
                mSoundData.LoadData(SoundPath);
            }
        }

        /// <summary>
        /// Rebuilds the voices only when the count changes: old players are disposed, which aborts
        /// any running note thread, and a fresh array is filled. The index restarts at 0, so
        /// indices handed out earlier now name the new players.
        /// </summary>
        private void SetPolyphony(int PolyphonyCount)
        {
            if (mPolyphonyCount != PolyphonyCount)
            {
                if (mNotes != null)
                {
                    for (int i = 0; i < mPolyphonyCount; i++)
                    {
                        mNotes[i].Dispose();
                    }
                }

                mPolyphonyCount = PolyphonyCount;
                mPolyphonyIndex = 0;
                mNotes = new CSoundPlayer[mPolyphonyCount];
                for (int i = 0; i < mPolyphonyCount; i++)
                {
                    mNotes[i] = new CSoundPlayer();
                }
            }
        }

        /// <summary>
        /// Disposes every voice; each CSoundPlayer aborts its own running thread.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < mNotes.Length; i++)
            {
                mNotes[i].Dispose();
            }
        }

        #region private classes

        private class CSoundData
        {
            private string mPath;
            public string Path
            {
                get { return mPath; }
            }
            /// <summary>
            /// Maps octave number to note number to entry. Note numbers are enmNotes values: 1-7
            /// for naturals and 9-13 for sharps and flats.
            /// </summary>
            Dictionary<int, Dictionary<int, CNoteData>> mData = new Dictionary<int, Dictionary<int, CNoteData>>();

            public CSoundData(string Path)
            {
                LoadData(Path);
            }

            /// <summary>
            /// Blank lines and lines starting with '#' are skipped. '[n]' starts octave n, and
            /// other lines read 'Note=file' followed by optional comma-separated key,value pairs.
            /// Because mData is cleared first, a line that fails to parse leaves only the entries
            /// read before it. A repeated octave header, or a repeated note within one octave,
            /// makes Dictionary.Add throw.
            /// </summary>
            public void LoadData(string Path)
            {
                mPath = Path;
                mData.Clear();

                StreamReader sr = new StreamReader(File.OpenRead(mPath + @"\Sound.lst"));
                int Octave = -1;

                // The file is closed also when a line does not parse.
                try
                {
                    while (sr.EndOfStream == false)
                    {
                        string Line = sr.ReadLine();
                        // Line[0] is tested on the untrimmed line, so a line with leading spaces
                        // is handled as a note line.
                        if (Line.Trim().Length != 0 && Line[0] != '#')
                        {
                            if (Line[0] == '[')
                            {
                                string[] SplitResult = Line.Split("[]".ToCharArray()); //Split on braced - should result with "","Octave#",""					
                                // Note lines that follow go into this octave. A note line that
                                // comes before any header looks up octave -1, which is not in
                                // mData, and the load throws.
                                Octave = Convert.ToInt32(SplitResult[1]);
                                mData.Add(Octave, new Dictionary<int, CNoteData>());
                            }
                            else
                            {
                                // For 'C=c1.wav,loop,-1,minimumlength,200' the split gives C,
                                // c1.wav, loop, -1, minimumlength, 200. The note is C (1), both
                                // sounds are the folder plus c1.wav, Loop is -1 and MinimumLength
                                // is 200.
                                string[] SplitResult = Line.Split("=,".ToCharArray());

                                // Case-insensitive parse of the note name; a name that is not in
                                // enmNotes throws.
                                enmNotes Note = (enmNotes)Enum.Parse(typeof(enmNotes), SplitResult[0], true);
                                int Loop = 0;
                                // LoopSound and FirstSound start as the same file, so without a
                                // loopsound key the repeats replay the first sound.
                                string LoopSound = mPath + @"\" + SplitResult[1];
                                int MinimumLength = 0;
                                string FirstSound = mPath + @"\" + SplitResult[1];
								if (SplitResult.Length > 2)
								{
                                    // Walks key,value pairs, and each recognized key consumes the
                                    // next token through ++i. An unrecognized key is ignored, and
                                    // its value is then read as the next key. A recognized key in
                                    // the last position indexes past the array and throws.
                                    for (int i = 2; i < SplitResult.Length; i++)
                                    {
                                        switch (SplitResult[i].Trim().ToLower())
                                        {
                                            case "loop":
                                                Loop = Convert.ToInt32(SplitResult[++i]);
                                                break;
                                            case "loopsound":
                                                LoopSound = mPath + @"\" + SplitResult[++i];
                                                break;
                                            case "minimumlength":
                                                MinimumLength = Convert.ToInt32(SplitResult[++i]);
                                                break;
                                        }
                                    }
								}

                                mData[Octave].Add((int)Note, new CNoteData(FirstSound, LoopSound, Loop, MinimumLength));
                            }
                        }
                    }
                }
                finally
                {
                    sr.Close();
                }
            }

            /// <summary>
            /// Note 8 (one above B) wraps to C of the next octave, and note 14 (one above Bb) wraps
            /// to C#. For example, octave 2 with note 8 reads mData[3][1]. A missing octave or note
            /// throws inside the try and yields null.
            /// </summary>
            public CNoteData GetNoteData(int Octave, int Note)
            {
                if (Note == (int)enmNotes.B + 1)
                {
                    Octave++;
                    Note = (int)enmNotes.C;
                }
                else if (Note == (int)enmNotes.Bb + 1)
                {
                    Octave++;
                    Note = (int)enmNotes.Cs;
                }

                try
                {
                    return mData[Octave][Note];
                }
                catch { }
                return null;
            }

            /// <summary>
            /// A null from GetNoteData makes .FirstSound throw, and the catch turns that into null.
            /// </summary>
            public string GetNote(int Octave, int Note)
            {
                try
                {
                    return GetNoteData(Octave, Note).FirstSound;
                }
                catch { }
                return null;
            }

            /// <summary>
            /// A null from GetNoteData makes .Loop throw, and the catch turns that into 0.
            /// </summary>
            public int GetLoop(int Octave, int Note)
            {
                try
                {
                    return GetNoteData(Octave, Note).Loop;
                }
                catch { }
                return 0;
            }

            /// <summary>
            /// Checks the raw keys without the 8 and 14 wrap, so Exists(2, 8) is false even when
            /// GetNoteData(2, 8) finds octave 3's C.
            /// </summary>
            public bool Exists(int Octave, int Note)
            {
                Dictionary<int, CNoteData> OctaveNotes;
                CNoteData NoteData;
                if (mData.TryGetValue(Octave, out OctaveNotes) && OctaveNotes.TryGetValue(Note, out NoteData))
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Naturals use 1-7 and accidentals 9-13, so 8 and 14 name no note, and GetNoteData
            /// maps them into the next octave.
            /// </summary>
            private enum enmNotes : int
            {
                C = 1,
                Cs = 9,
                D = 2,
                Eb = 10,
                E = 3,
                F = 4,
                Fs = 11,
                G = 5,
                Ab = 12,
                A = 6,
                Bb = 13,
                B = 7,
            }
        }

        /// <summary>
        /// Immutable after construction; FirstSound and LoopSound hold full paths built by
        /// LoadData.
        /// </summary>
        private class CNoteData
        {
            private string mLoopSound;
            public string LoopSound
            {
                get { return mLoopSound; }
            }
            private string mFirstSound;
            public string FirstSound
            {
                get { return mFirstSound; }
            }
            private int mLoop;
            public int Loop
            {
                get { return mLoop; }
            }
            private int mMinimumLength;
            public int MinimumLength
            {
                get { return mMinimumLength; }
            }

            public CNoteData(string FirstSound, string LoopSound, int Loop, int MinimumLength)
            {
                this.mFirstSound = FirstSound;
                this.mLoopSound = LoopSound;
                this.mLoop = Loop;
                this.mMinimumLength = MinimumLength;
            }
        }

        private class CSoundPlayer : IDisposable
        {
            /// <summary>
            /// Shared between the caller and the player thread: Stop clears it, and the player
            /// thread sets it before looping and re-reads it between repeats.
            /// </summary>
            bool mContinueLooping;
            CNoteData mNoteData;
            /// <summary>
            /// The thread that owns this voice, or null once that thread has finished. A newer Play
            /// replaces it, which makes an older thread leave its repeat loop.
            /// </summary>
            Thread mPlayerThread;
            SoundPlayer mFirstPlayer;
            SoundPlayer mLoopPlayer;

            public CSoundPlayer()
            {
                mFirstPlayer = new SoundPlayer();
                mLoopPlayer = new SoundPlayer();
            }

            /// <summary>
            /// Stops any running note, then starts a new thread for this one. The caller then
            /// sleeps MinimumLength milliseconds, so with 0 it returns at once.
            /// </summary>
            public void Play(CNoteData NoteData)
            {
                if (NoteData == null)
                {
                    return;
                }

                if (mPlayerThread != null)
                {
                    Stop();
                }
                mNoteData = NoteData;
                mPlayerThread = new Thread(new ThreadStart(PlaySoundThreadFunction));
                mPlayerThread.Start();
                
                Thread.Sleep(NoteData.MinimumLength);
            }

            /// <summary>
            /// The first player is stopped only when MinimumLength is above 0; with 0 the first
            /// sound keeps playing. The loop player is stopped in every case, and clearing
            /// mContinueLooping keeps further repeats from starting.
            /// </summary>
            public void Stop()
            {
                mContinueLooping = false;
                if (mNoteData != null && mNoteData.MinimumLength > 0)
                {
                    mFirstPlayer.Stop();
                }
                mLoopPlayer.Stop();
            }

            /// <summary>
            /// With Loop 0 the first sound starts asynchronously and the thread finishes right
            /// away. Loop -1 repeats the loop sound until stopped or superseded, and Loop n &gt; 0
            /// gives up to n repeats. Any other negative value plays the first sound with no
            /// repeats. Playback errors such as a missing file are swallowed.
            /// </summary>
            protected void PlaySoundThreadFunction()
            {
                mFirstPlayer.SoundLocation = mNoteData.FirstSound;
                if (mNoteData.Loop == 0)
                {
                    try
                    {
                        mFirstPlayer.Play();
                    }
                    catch { }
                }
                else
                {
                    mContinueLooping = true;
                    // start preparing looping while we play the first sound
                    mLoopPlayer.SoundLocation = mNoteData.LoopSound;
                    mLoopPlayer.LoadAsync();

                    try
                    {
                        // PlaySync keeps the repeats from starting until the first sound has
                        // ended. The loops re-check mContinueLooping between passes, and end once
                        // a newer Play has started another thread on this voice.
                        mFirstPlayer.PlaySync();

                        if (mNoteData.Loop == -1)
                        {
                            while (mContinueLooping && mPlayerThread == Thread.CurrentThread)
                            {
                                mLoopPlayer.PlaySync();
                            }
                        }
                        else
                        {
                            for (int i = 0; i < mNoteData.Loop && mContinueLooping && mPlayerThread == Thread.CurrentThread; i++)
                            {
                                mLoopPlayer.PlaySync();
                            }
                        }
                    }
                    catch { }
                }
                // Marks the voice idle, so Play and Dispose skip it, unless a newer Play has
                // already started another thread.
                Interlocked.CompareExchange(ref mPlayerThread, null, Thread.CurrentThread);
            }

            /// <summary>
            /// Aborts a thread that still owns the voice, then releases both players.
            /// </summary>
            public void Dispose()
            {
                if (mPlayerThread != null)
                {
                    mPlayerThread.Abort();
                }
                mFirstPlayer.Dispose();
                mLoopPlayer.Dispose();
            }
        }

        #endregion
    }
}
