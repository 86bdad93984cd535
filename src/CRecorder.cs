/*
 * Keeps a time-stamped list of note starts and stops under a lock, since replay, Save and Load may
 * run beside recording. StartNote and StopNote append events stamped from a stopwatch that Clear
 * restarts, and a per-finger table pairs each stop with its start's note and octave. Play copies
 * the list to a background thread, which waits out each event's time and raises NoteStart or
 * NoteEnd, then PlaybackEnded; Stop wakes that thread early and ends it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SimplePiano
{
    /// <summary>
    /// Records note starts and ends with the time since the recording began, and replays them
    /// on a thread of its own at the same times. A saved recording has one event a line:
    /// "time,command,note,octave,finger", the time in milliseconds.
    /// </summary>
    public class CRecorder
    {
        private class CRecordEvent
        {
            public int Time;
            public enmRecorderCommand Command;
            public int Note;
            public int Octave;
            public int Finger;

            public CRecordEvent(int Time, enmRecorderCommand Command, int Note, int Octave, int Finger)
            {
                this.Time = Time;
                this.Command = Command;
                this.Note = Note;
                this.Octave = Octave;
                this.Finger = Finger;
            }
        }

        public event NoteStartEventHandler NoteStart;
        public event NoteEndEventHandler NoteEnd;
        public event PlaybackEndedEventHandler PlaybackEnded;

        /// <summary>
        /// Shared between the recording thread and Play, Save and Load; each access locks on the
        /// list itself.
        /// </summary>
        private List<CRecordEvent> mEvents = new List<CRecordEvent>();
        /// <summary>
        /// The start event of the note each finger holds, so that its end carries the same note.
        /// </summary>
        private CRecordEvent[] mFingerNotes;
        private Stopwatch mClock = new Stopwatch();
        /// <summary>
        /// Starts set, so Stop before any Play only sets an already-set event; Play replaces it
        /// with a fresh unset one for each replay.
        /// </summary>
        private ManualResetEvent mStopEvent = new ManualResetEvent(true);

        public CRecorder(int FingerCount)
        {
            mFingerNotes = new CRecordEvent[FingerCount];
            // Starts the clock, so event times count from construction until the next Clear.
            Clear();
        }

        public void Clear()
        {
            lock (mEvents)
            {
                mEvents.Clear();
            }
            // A note held across Clear gets no Stop event, since its start is forgotten here.
            Array.Clear(mFingerNotes, 0, mFingerNotes.Length);
            mClock.Reset();
            mClock.Start();
        }

        public void StartNote(int Note, int Octave, int Finger)
        {
            // A second start on a finger that already holds a note overwrites its entry, so the
            // earlier note never gets a Stop event.
            mFingerNotes[Finger] = AddEvent(enmRecorderCommand.Start, Note, Octave, Finger);
        }

        public void StopNote(int Finger)
        {
            CRecordEvent Started = mFingerNotes[Finger];
            // A stop for a finger with no recorded start adds nothing, so a repeated StopNote
            // gives one Stop event.
            if (Started != null)
            {
                AddEvent(enmRecorderCommand.Stop, Started.Note, Started.Octave, Finger);
                mFingerNotes[Finger] = null;
            }
        }

        private CRecordEvent AddEvent(enmRecorderCommand Command, int Note, int Octave, int Finger)
        {
            // Time is the stopwatch's milliseconds since the last Clear, cut to int.
            CRecordEvent Event = new CRecordEvent((int)mClock.ElapsedMilliseconds, Command, Note, Octave, Finger);
            lock (mEvents)
            {
                mEvents.Add(Event);
            }
            return Event;
        }

        /// <summary>
        /// Starts the replay and returns at once.
        /// </summary>
        public void Play()
        {
            CRecordEvent[] Events;
            lock (mEvents)
            {
                // Copying under the lock keeps events recorded during the replay out of what this
                // replay plays.
                Events = mEvents.ToArray();
            }
            // Each replay has its own event, captured by the thread, so Stop reaches only the most
            // recent Play.
            ManualResetEvent StopEvent = new ManualResetEvent(false);
            mStopEvent = StopEvent;
            Thread PlayThread = new Thread(() => PlayThreadFunction(Events, StopEvent));
            // A background thread does not keep the process alive if the program exits mid-replay.
            PlayThread.IsBackground = true;
            PlayThread.Start();
        }

        /// <summary>
        /// Ends a running replay; it raises no event after this, PlaybackEnded included.
        /// </summary>
        public void Stop()
        {
            mStopEvent.Set();
        }

        /// <summary>
        /// Runs on the replay thread, so NoteStart, NoteEnd and PlaybackEnded handlers run there,
        /// not on the thread that called Play.
        /// </summary>
        private void PlayThreadFunction(CRecordEvent[] Events, ManualResetEvent StopEvent)
        {
            Stopwatch Clock = Stopwatch.StartNew();
            foreach (CRecordEvent Event in Events)
            {
                // Times are absolute from the recording's start, measured against this replay's
                // clock: an event at 600 ms with 250 ms elapsed waits 350 ms; one already late
                // waits 0. A first event at 1200 ms means 1.2 s of silence before it.
                int Wait = Math.Max(0, Event.Time - (int)Clock.ElapsedMilliseconds);
                // WaitOne returns true only when Stop set the event, which ends the replay before
                // this event and skips PlaybackEnded.
                if (StopEvent.WaitOne(Wait))
                {
                    return;
                }

                NoteEventArgs e = new NoteEventArgs(Event.Note, Event.Octave, Event.Finger);
                if (Event.Command == enmRecorderCommand.Start)
                {
                    // Copying the delegate means a handler removed on another thread between test
                    // and call cannot leave it null.
                    NoteStartEventHandler Handler = NoteStart;
                    if (Handler != null)
                    {
                        Handler(this, e);
                    }
                }
                else
                {
                    NoteEndEventHandler Handler = NoteEnd;
                    if (Handler != null)
                    {
                        Handler(this, e);
                    }
                }
            }

            PlaybackEndedEventHandler EndHandler = PlaybackEnded;
            // Checks once more for a Stop that came after the last event's wait.
            if (EndHandler != null && !StopEvent.WaitOne(0))
            {
                EndHandler(this, EventArgs.Empty);
            }
        }

        public void Save(StreamWriter Writer)
        {
            lock (mEvents)
            {
                foreach (CRecordEvent Event in mEvents)
                {
                    // Command is written by name, e.g. "Start", which Enum.Parse in Load reads
                    // back.
                    Writer.WriteLine(Event.Time + "," + Event.Command + "," + Event.Note + "," + Event.Octave + "," + Event.Finger);
                }
            }
        }

        /// <summary>
        /// Replaces the recording with what Save wrote.
        /// </summary>
        public void Load(StreamReader Reader)
        {
            // Everything is parsed first, so a bad line throws before the current recording is
            // touched.
            List<CRecordEvent> Events = new List<CRecordEvent>();
            string Line;
            while ((Line = Reader.ReadLine()) != null)
            {
                if (Line.Trim().Length != 0)
                {
                    // A line with fewer than five fields throws; extra fields are ignored.
                    string[] Fields = Line.Split(',');
                    Events.Add(new CRecordEvent(Convert.ToInt32(Fields[0]),
                                                (enmRecorderCommand)Enum.Parse(typeof(enmRecorderCommand), Fields[1]),
                                                Convert.ToInt32(Fields[2]),
                                                Convert.ToInt32(Fields[3]),
                                                Convert.ToInt32(Fields[4])));
                }
            }
            // Load leaves the per-finger table and the clock alone, so a note started before Load
            // can still add a Stop, and later events are timed from the last Clear.
            lock (mEvents)
            {
                mEvents.Clear();
                mEvents.AddRange(Events);
            }
        }
    }
}
