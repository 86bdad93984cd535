/*
 * An abstract base holds a ring of SoundPlayer voices and the current octave, and a subclass
 * driven by Sound.lst plays each note directly on one of those voices. CSoundListInstrument reads
 * the list into its own CSoundData. Its PlayNote takes a file path and loop value from that data
 * and starts either a one-shot or an endlessly looping sound on the next voice. Looping notes
 * return a voice index for StopNote, while one-shot notes return -1 and play to their end.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.IO;

namespace SimplePiano
{
    /// <summary>
    /// The constructor calls the abstract SetSound and SetOctave before any derived constructor
    /// body runs, so overrides cannot rely on fields that the derived constructor sets.
    /// </summary>
    public abstract class CInstrumentOld : IDisposable
    {
        protected int mPolyphonyCount = 1;
        protected string mSoundPath = "";
        protected int mCurrentOctave = -1;

        protected SoundPlayer[] mNotes;
        /// <summary>
        /// The next voice to use; it wraps through the modulo in PlayNote.
        /// </summary>
        protected int mPolyphonyIndex = 0;

        public CInstrumentOld(string SoundPath, int PolyphonyCount)
        {
            mPolyphonyCount = PolyphonyCount;
            SetSound(SoundPath);
            SetOctave(2);

            // Voices are created after SetSound and SetOctave, and no member here resizes them.
            mNotes = new SoundPlayer[mPolyphonyCount];
            for (int i = 0; i < mPolyphonyCount; i++)
            {
                mNotes[i] = new SoundPlayer();
            }
        }

        public int CurrentOctave
        {
            get { return mCurrentOctave; }
            set { SetOctave(value); }
        }

        public virtual string CurrentSound
        {
            get { return mSoundPath; }
            set { SetSound(value); }
        }

        public abstract int PlayNote(int Note);
        public virtual int PlayNote(int Note, int Octave)
        {
            SetOctave(Octave);
            return PlayNote(Note);
        }
        
        protected abstract void SetOctave(int Octave);
        protected abstract void SetSound(string SoundPath);

        public void Dispose()
        {
            for (int i = 0; i < mNotes.Length; i++)
            {
                mNotes[i].Dispose();
            }
        }
    }

    public class CSoundListInstrument : CInstrumentOld
    {
        private CSoundData mSoundData;

        /// <summary>
        /// Only the setter is overridden, so the getter still returns mSoundPath. The setter stores
        /// the path through SetSound and then reloads the list every time, even for the same path.
        /// </summary>
        public override string CurrentSound
        {
            set
            {
                base.CurrentSound = value;

                mSoundData.LoadData(value);
            }
        }

        public CSoundListInstrument(string SoundPath, int PolyphonyCount)
            : base(SoundPath, PolyphonyCount)
        {
            // SetSound first runs from the base constructor, before this line, so it only stores
            // the path, and the list is loaded here.
            mSoundData = new CSoundData(SoundPath);
        }

        protected override void SetOctave(int Octave)
        {
            mCurrentOctave = Octave;
        }

        protected override void SetSound(string SoundPath)
        {
            mSoundPath = SoundPath;
        }

        /// <summary>
        /// Returns -1 in three cases: the note is not found (and the index does not advance), the
        /// sound is one-shot, or PlayLooping threw. Otherwise it returns the voice index for
        /// StopNote. Any non-zero Loop plays endlessly, and the count itself is not used.
        /// </summary>
        public override int PlayNote(int Note)
        {
            int Result = mPolyphonyIndex;

			string NotePath = mSoundData.GetNote(mCurrentOctave, Note);
            if (NotePath != null )
            {
                mNotes[mPolyphonyIndex].SoundLocation = NotePath;

                // GetLoop has no catch, but it runs only after GetNote found the same entry with
                // the same wrap, so the lookup succeeds.
                if (mSoundData.GetLoop(mCurrentOctave, Note) == 0)
                {
                    // this is not a looping sound. Make sure to send back -1 in this case
                    Result = -1;
                    try
                    {
                        mNotes[mPolyphonyIndex].Play();
                    }
                    catch { };
                }
                else
                {
                    // not using play sync, to be able to play several sounds at the same time
                    try
                    {
                        mNotes[mPolyphonyIndex].PlayLooping();
                    }
                    catch
                    {
						Result = -1;
					}
                }
                mPolyphonyIndex++;
                mPolyphonyIndex %= mPolyphonyCount;
            }
            else
            {
                Result = -1;
            }

            return Result;
        }

        /// <summary>
        /// Index is a value returned by PlayNote, and -1 (one-shot or failed notes) is ignored.
        /// </summary>
        public void StopNote(int Index)
        {
            if (Index != -1)
            {
                mNotes[Index].Stop();
            }
        }

        /// <summary>
        /// Passes the raw octave and note; notes 8 and 14 are not wrapped here as they are in
        /// GetNote.
        /// </summary>
        public bool Exists(int Octave, int Note)
        {
            return mSoundData.Exists(Octave, Note);
        }

        private class CSoundData
        {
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

            private class CNoteData
            {
                /// <summary>
                /// The file name as written in the list; GetNote adds the folder in front.
                /// </summary>
                public string FileName;
                public int Loop;

                public CNoteData(string FileName, int Loop)
                {
                    this.FileName = FileName;
                    this.Loop = Loop;
                }
            }

            string mPath;
            Dictionary<int, Dictionary<int, CNoteData>> mData = new Dictionary<int, Dictionary<int, CNoteData>>();

            public CSoundData(string Path)
            {
                LoadData(Path);
            }

            /// <summary>
            /// Uses the same list format as CInstrument's loader, but only the loop key is read.
            /// Other keys are skipped, and their values are then tested as keys.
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
                        if (Line.Trim().Length != 0 && Line[0] != '#')
                        {
                            if (Line[0] == '[')
                            {
                                string[] SplitResult = Line.Split("[]".ToCharArray()); //Split on braced - should result with "","Octave#",""					
                                Octave = Convert.ToInt32(SplitResult[1]);
                                mData.Add(Octave, new Dictionary<int, CNoteData>());
                            }
                            else
                            {
                                string[] SplitResult = Line.Split("=,".ToCharArray());

                                enmNotes Note = (enmNotes)Enum.Parse(typeof(enmNotes), SplitResult[0], true);
                                int Loop = 0;
								if (SplitResult.Length > 2)
								{
									for (int i = 2; i < SplitResult.Length; i++)
									{
										if (SplitResult[i].Trim().ToLower() == "loop")
										{
											Loop = Convert.ToInt32(SplitResult[++i]);
										}
									}
								}
                                mData[Octave].Add((int)Note, new CNoteData(SplitResult[1], Loop));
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
            /// Notes 8 and 14 wrap to C and C# of the next octave, and a missing entry is caught
            /// and gives null. For folder X and entry c1.wav the result is X\c1.wav.
            /// </summary>
            public string GetNote(int Octave, int Note)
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
					return mPath + @"\" + mData[Octave][Note].FileName;
				}
				catch { }
                return null;
            }

            /// <summary>
            /// Uses the same wrap as GetNote but has no catch, so a missing entry throws
            /// KeyNotFoundException.
            /// </summary>
            public int GetLoop(int Octave, int Note)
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
                return mData[Octave][Note].Loop;
            }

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
        }
    }
}
