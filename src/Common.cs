/*
 * Declares the delegate types for note-start, note-end and playback-ended events, plus the shared
 * enums for commands, instrument kinds and recorder actions. Command values are negative and
 * grouped by hundreds per feature.
 */
using System;

namespace SimplePiano
{
    public delegate void NoteEndEventHandler(object sender, NoteEventArgs e);
    public delegate void NoteStartEventHandler(object sender, NoteEventArgs e);
    public delegate void PlaybackEndedEventHandler(object sender, EventArgs e);

    public enum enmCommands : int
    {
        Quit = -100,
        Octave1 = -200,
        Octave2 = -201,
        Octave3 = -202,
        Settings = -300,
        Record = -400,
        Replay = -401,
        ChordOff = -500,
        ChordMajor = -501,
        ChordMinor = -502,
        ChordMinor7 = -503,
    }

    public enum enmInstrumentType : int
    {
        Invalid = 0,
        Memory = 1,
        Disk = 2,
    }

    public enum enmRecorderCommand : int
    {
        Start = 0,
        Stop = 1,
    }
}
