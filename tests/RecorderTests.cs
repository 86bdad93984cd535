/*
 * Tests recording and replay both through the form (Record at (168, 16), Replay at (216, 16), Quit
 * and the settings Recorder tab) and on CRecorder alone. Recordings are compared as the text Save
 * writes, with Notes dropping the time so the checks do not depend on timing. Recording.spr in the
 * program folder is the file the form loads at start and writes on Quit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SimplePiano.Tests
{
    [Collection("Piano")]
    public class RecorderTests
    {
        const int X = TestPiano.NormalX;
        static readonly string RecordingFile = Path.Combine(TestPiano.AppDir, "Recording.spr");

        /// <summary>The recording as Save writes it, less the times.</summary>
        static string[] Notes(CRecorder Recorder)
        {
            // Drops everything up to the first comma: "0,Start,7,2,0" becomes "Start,7,2,0".
            return Saved(Recorder).Select(l => l.Substring(l.IndexOf(',') + 1)).ToArray();
        }

        static string[] Saved(CRecorder Recorder)
        {
            MemoryStream Stream = new MemoryStream();
            StreamWriter Writer = new StreamWriter(Stream);
            Recorder.Save(Writer);
            // Flush moves buffered text into the stream before it is read.
            Writer.Flush();
            // Splitting on both CR and LF without empty entries gives one string per event
            // whatever line end WriteLine used.
            return Encoding.UTF8.GetString(Stream.ToArray()).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Records keys held 300 ms each, 200 ms apart, with the Record button.</summary>
        static void Record(TestPiano Piano, params int[] Keys)
        {
            // The first tap turns recording on and the last turns it off; keys are held 300 ms
            // with 200 ms between, so starts fall about 500 ms apart.
            Piano.Tap(168, 16);
            foreach (int Key in Keys)
            {
                Piano.Down(X, TestPiano.KeyY(Key));
                TestPiano.Pump(300);
                Piano.Up(X, TestPiano.KeyY(Key));
                TestPiano.Pump(200);
            }
            Piano.Tap(168, 16);
        }

        static void AnswerFileDialog(Form Dialog, string FileName)
        {
            // Fills the first plain ComboBox whose text has no '*', then presses the Save or Open
            // button.
            Dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && !c.Text.Contains("*")).Text = FileName;
            Dialog.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
        }

        [Fact]
        public void RecordButtonTogglesRecordingAndDropsTheOldRecording()
        {
            // A prior Recording.spr, which the form loads at start when KeepRecording is set.
            File.WriteAllText(RecordingFile, "0,Start,7,2,0\n");
            TestPiano Piano = TestPiano.Start(KeepRecording: true);
            // The loaded recording is in place before Record is tapped.
            Assert.Equal(new[] { "Start,7,2,0" }, Notes(Piano.Recorder));
            Piano.Tap(168, 16);
            Assert.True(Piano.ButtonPressed("Record"));
            Piano.Tap(X, TestPiano.KeyY(1));
            Piano.Tap(X, TestPiano.KeyY(3));
            Piano.Tap(168, 16);
            Assert.False(Piano.ButtonPressed("Record"));
            Piano.Tap(X, TestPiano.KeyY(5));
            // Turning Record on dropped the loaded event, and key 5, tapped after Record was
            // turned off, is not kept; single touches use finger 0.
            Assert.Equal(new[] { "Start,1,2,0", "Stop,1,2,0", "Start,3,2,0", "Stop,3,2,0" }, Notes(Piano.Recorder));
            Piano.Close();
        }

        [Fact]
        public void ReplayShowsTheRecordedKeysInOrderAndRhythmAndASecondTapStopsIt()
        {
            TestPiano Piano = TestPiano.Start();
            Record(Piano, 1, 3);
            Speaker Speaker = new Speaker();
            Piano.Tap(216, 16);
            Assert.True(Piano.ButtonPressed("Replay"));
            Stopwatch Clock = Stopwatch.StartNew();
            long First = -1, Second = -1;
            // Notes the first time each key shows pressed while pumping, until the Replay button
            // releases at the end, within 4 s.
            Assert.True(TestPiano.Pump(() =>
            {
                if (First < 0 && Piano.KeyPressed(1)) First = Clock.ElapsedMilliseconds;
                if (Second < 0 && Piano.KeyPressed(3)) Second = Clock.ElapsedMilliseconds;
                return !Piano.ButtonPressed("Replay");
            }, 4000));
            Assert.True(First >= 0 && Second >= 0);
            // Starts were recorded about 500 ms apart, so 350 to 800 ms allows for timer and pump
            // delay.
            Assert.InRange(Second - First, 350, 800);
            Assert.False(Piano.KeyPressed(1) || Piano.KeyPressed(3));
            Assert.True(Speaker.Heard(Tones.Of(2, 0), Tones.Of(2, 4)));

            Piano.Tap(216, 16);
            Assert.True(TestPiano.Pump(() => Piano.KeyPressed(1), 2000));
            // A second tap during replay, after key 1 has shown, stops it: key 3 never appears in
            // the following second.
            Piano.Tap(216, 16);
            Assert.False(Piano.ButtonPressed("Replay"));
            TestPiano.Pump(1000);
            Assert.False(Piano.KeyPressed(3));
            Piano.Close();
        }

        [Fact]
        public void QuitSavesTheRecordingAndTheNextStartReplaysIt()
        {
            TestPiano Piano = TestPiano.Start();
            Record(Piano, 2);
            // Quit writes the recording to Recording.spr.
            Piano.Tap(210, 48);
            Assert.Contains(",Start,2,2,0", File.ReadAllText(RecordingFile));

            Piano = TestPiano.Start(KeepRecording: true);
            Speaker Speaker = new Speaker();
            Piano.Tap(216, 16);
            Assert.True(TestPiano.Pump(() => Piano.KeyPressed(2), 2000));
            Assert.True(Speaker.Heard(Tones.Of(2, 2)));
            Piano.Close();
        }

        [Fact]
        public void AStartWhoseSkinFailsEndsTheProgramAndKeepsTheRecording()
        {
            string Small = Path.Combine(TestPiano.AppDir, "Skins", "Small");
            Directory.CreateDirectory(Small);
            File.WriteAllText(Path.Combine(Small, "Small.skn"), "Display=0,0,120,160\n");
            File.WriteAllText(RecordingFile, "0,Start,7,2,0\n");
            // Stores "Small", a skin that fails on the 240x320 screen, as the skin to load at
            // start.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\SimplePiano").SetValue("Skin", "Small");
            bool Shown = false;
            TestPiano.WhenOpen("Error loading skin", f => { Shown = true; f.Close(); });
            TestPiano Piano = new TestPiano();
            Piano.Show();
            Assert.True(TestPiano.Pump(() => Shown, 10000));
            Assert.True(TestPiano.Pump(() => Piano.IsDisposed, 3000));
            // The failed start must leave the saved recording as it was.
            Assert.Equal("0,Start,7,2,0", File.ReadAllText(RecordingFile).Trim());
        }

        [Fact]
        public void SettingsRecorderTabSavesLoadsAndSetsRecordMode()
        {
            TestPiano Piano = TestPiano.Start();
            Record(Piano, 4);
            string Saved = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".spr");
            string Loaded = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".spr");
            File.WriteAllText(Loaded, "0,Start,6,2,0\n100,Stop,6,2,0\n");
            TestPiano.WhenOpen("Save As", Dialog => AnswerFileDialog(Dialog, Saved));
            // Saves to the file named in the Save As dialog.
            TestPiano.OpenSettings(Piano, Settings => { Click(Settings, "btnSavePlayback"); TestPiano.Choose(Settings, 0); });
            Assert.Contains(",Start,4,2,0", File.ReadAllText(Saved));

            TestPiano.WhenOpen("Open", Dialog => AnswerFileDialog(Dialog, Loaded));
            // Loads a recording of note 6 through the Open dialog; Replay then presses key 6.
            TestPiano.OpenSettings(Piano, Settings => { Click(Settings, "btnLoadPlayback"); TestPiano.Choose(Settings, 0); });
            Piano.Tap(216, 16);
            Assert.True(TestPiano.Pump(() => Piano.KeyPressed(6), 2000));

            // RecordMode from the settings turns the Record button on and off.
            TestPiano.OpenSettings(Piano, Settings => { Settings.RecordMode = true; TestPiano.Choose(Settings, 1); });
            Assert.True(Piano.ButtonPressed("Record"));
            TestPiano.OpenSettings(Piano, Settings => { Settings.RecordMode = false; TestPiano.Choose(Settings, 1); });
            Assert.False(Piano.ButtonPressed("Record"));
            Piano.Close();
        }

        static void Click(SettingsForm Settings, string Button)
        {
            // Selects the Recorder tab before clicking a button on it.
            TestPiano.Private<TabControl>(Settings, "tabControl").SelectedTab = TestPiano.Private<TabPage>(Settings, "tpRecorder");
            TestPiano.Private<Button>(Settings, Button).PerformClick();
        }

        [Fact]
        public void SaveThenLoadKeepsEveryEventAndTimeAndClearEmpties()
        {
            CRecorder Recorder = new CRecorder(5);
            Recorder.StartNote(1, 2, 0);
            // 50 ms between starts gives the second event a time of at least 50.
            Thread.Sleep(50);
            Recorder.StartNote(3, 1, 1);
            // Each stop reuses its finger's start, so four events result.
            Recorder.StopNote(0);
            Recorder.StopNote(1);
            string[] Events = Saved(Recorder);
            Assert.Equal(4, Events.Length);
            Assert.True(int.Parse(Events[1].Split(',')[0]) >= 50);

            MemoryStream Stream = new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", Events)));
            CRecorder Copy = new CRecorder(5);
            // A pending start on Copy; Load replaces the list, so Saved(Copy) must equal Events
            // exactly.
            Copy.StartNote(9, 9, 0);
            Copy.Load(new StreamReader(Stream));
            Assert.Equal(Events, Saved(Copy));
            Copy.Clear();
            Assert.Empty(Saved(Copy));
        }

        [Fact]
        public void StopEndsAReplayWithNoNoteStartAfterIt()
        {
            // Events at 0, 0, 600 and 700 ms: Stop at about 300 ms comes after the first Start and
            // before the second.
            MemoryStream Stream = new MemoryStream(Encoding.UTF8.GetBytes("0,Start,1,2,0\n0,Stop,1,2,0\n600,Start,2,2,0\n700,Stop,2,2,0\n"));
            CRecorder Recorder = new CRecorder(5);
            Recorder.Load(new StreamReader(Stream));
            int Started = 0, Ended = 0;
            Recorder.NoteStart += (s, e) => Started++;
            Recorder.PlaybackEnded += (s, e) => Ended++;
            Recorder.Play();
            Thread.Sleep(300);
            Recorder.Stop();
            // Waiting past 700 ms shows that the later Start and PlaybackEnded never fire.
            Thread.Sleep(700);
            Assert.Equal(1, Started);
            Assert.Equal(0, Ended);
        }
    }
}
