using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using SimplePiano;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimplePiano.Tests
{
    /// <summary>
    /// The program's form, with the mouse events that Windows Forms raises from a tap.
    /// </summary>
    public class TestPiano : CSimplePiano
    {
        public static readonly string AppDir = Path.GetDirectoryName(typeof(CSimplePiano).Assembly.Location);
        public const int Key1Y = 80, KeyHeight = 32;

        public TestPiano() : base("SimplePiano")
        {
        }

        /// <summary>
        /// Starts the program with the settings given (as the registry keeps them between runs)
        /// and waits until the keyboard has replaced the start screen.
        /// </summary>
        public static TestPiano Start(string Sound = "Tones", int VibrateLength = -1, int Led = -1, bool KeepRecording = false)
        {
            Tones.Make();
            if (!KeepRecording)
            {
                File.Delete(Path.Combine(AppDir, "Recording.spr"));
            }
            RegistryKey RKey = Registry.CurrentUser.CreateSubKey(@"Software\SimplePiano");
            RKey.SetValue("Sound", Sound);
            RKey.SetValue("Skin", "Default");
            RKey.SetValue("Polyphony", 5);
            RKey.SetValue("VibrateLength", VibrateLength);
            RKey.SetValue("VibrationLedIndex", Led);
            RKey.Close();

            TestPiano Piano = new TestPiano();
            Piano.Show();
            Assert.True(Pump(() => !Piano.Field<Panel>("panel1").Visible && Piano.Field<object>("mRecorder") != null, 10000));
            Pump(300);
            return Piano;
        }

        public void Down(int X, int Y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, X, Y, 0)); }
        public void Slide(int X, int Y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, X, Y, 0)); }
        public void Up(int X, int Y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, X, Y, 0)); }
        public void Tap(int X, int Y) { Down(X, Y); Up(X, Y); }

        /// <summary>Y of a normal key's middle, keys 1 to 8 from top to bottom.</summary>
        public static int KeyY(int Key) { return Key1Y + KeyHeight * (Key - 1); }
        public const int NormalX = 200;

        public bool KeyPressed(int Slot) { return ((CGUIKey[])Field<object>("mKeys"))[Slot].Pressed; }
        public bool ButtonPressed(string Name) { return Field<Dictionary<string, CGUIKey>>("mGuiKeys")[Name].Pressed; }
        public bool OctavePressed(int Octave) { return Field<CGUIKey[]>("mOctaveKeys")[Octave - 1].Pressed; }
        public CInstrument Instrument { get { return Field<CInstrument>("mPiano"); } }
        public CRecorder Recorder { get { return Field<CRecorder>("mRecorder"); } }

        public T Field<T>(string Name)
        {
            return Private<T>(this, Name);
        }

        /// <summary>A private field of a form (its controls, its state).</summary>
        public static T Private<T>(object Owner, string Name)
        {
            Type Type = Owner.GetType();
            while (Type.GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
            {
                Type = Type.BaseType;
            }
            return (T)Type.GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
        }

        public static bool Pump(Func<bool> Condition, int TimeoutMs)
        {
            Stopwatch Clock = Stopwatch.StartNew();
            while (!Condition())
            {
                if (Clock.ElapsedMilliseconds > TimeoutMs)
                {
                    return false;
                }
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        public static void Pump(int Ms)
        {
            Pump(() => false, Ms);
        }

        /// <summary>
        /// Answers the next modal window titled Title (a dialog or a message box) once it is open.
        /// </summary>
        public static void OpenSettings(TestPiano Piano, Action<SettingsForm> Answer)
        {
            WhenOpen("Settings", f => Answer((SettingsForm)f));
            Piano.Tap(150, 48);
        }

        /// <summary>The dialog's Ok (1) or Cancel (0) menu item.</summary>
        public static void Choose(Form Dialog, int Item)
        {
            Dialog.Menu.MenuItems[Item].PerformClick();
        }

        public static Timer WhenOpen(string Title, Action<Form> Answer)
        {
            Timer Watch = new Timer();
            Watch.Interval = 50;
            Watch.Tick += (s, e) =>
            {
                Form Open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == Title && f.Visible && !(f is CSimplePiano));
                if (Open != null)
                {
                    Watch.Stop();
                    Answer(Open);
                }
            };
            Watch.Start();
            return Watch;
        }
    }

    /// <summary>
    /// The settings that the tests write, kept as the user had them before the first test and
    /// put back after the last: the program's own key and the phone's HTC keys (pinch settings).
    /// A key that was not there is deleted again.
    /// </summary>
    public class SavedSettings : IDisposable
    {
        private readonly List<Action> mRestore = new List<Action>();

        public SavedSettings()
        {
            Save(Registry.CurrentUser, @"Software\SimplePiano");
            Save(Registry.LocalMachine, @"Software\HTC");
        }

        private void Save(RegistryKey Root, string Path)
        {
            mRestore.Add(() => Root.DeleteSubKeyTree(Path, false));
            Copy(Root, Path);
        }

        /// <summary>Adds what makes the key and its subkeys again, with their values.</summary>
        private void Copy(RegistryKey Root, string Path)
        {
            using (RegistryKey Key = Root.OpenSubKey(Path))
            {
                if (Key == null)
                {
                    return;
                }
                mRestore.Add(() => Root.CreateSubKey(Path).Close());
                foreach (string Name in Key.GetValueNames())
                {
                    object Value = Key.GetValue(Name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    RegistryValueKind Kind = Key.GetValueKind(Name);
                    mRestore.Add(() => { using (RegistryKey Again = Root.CreateSubKey(Path)) Again.SetValue(Name, Value, Kind); });
                }
                foreach (string Sub in Key.GetSubKeyNames())
                {
                    Copy(Root, Path + @"\" + Sub);
                }
            }
        }

        public void Dispose()
        {
            mRestore.ForEach(Restore => Restore());
        }
    }

    /// <summary>The tests that start the program, which saves its settings when it closes.</summary>
    [CollectionDefinition("Piano")]
    public class PianoCollection : ICollectionFixture<SavedSettings>
    {
    }

    /// <summary>
    /// Sound folders for the tests: every WAV holds one sample value for its whole length, so
    /// that what the speaker stand-in wrote tells which file played.
    /// </summary>
    public static class Tones
    {
        public static readonly string[] Notes = { "C", "Cs", "D", "Eb", "E", "F", "Fs", "G", "Ab", "A", "Bb", "B" };

        /// <summary>The sample value of a note (index in Notes) of an octave in the Tones folder.</summary>
        public static byte Of(int Octave, int Note) { return (byte)(0x10 + 12 * (Octave - 1) + Note); }

        public static void Make()
        {
            List<string> Lines = new List<string>();
            for (int Octave = 1; Octave <= 4; Octave++)
            {
                Lines.Add("[" + Octave + "]");
                for (int Note = 0; Note < 12; Note++)
                {
                    Lines.Add(Notes[Note] + "=" + Notes[Note] + Octave + ".wav" + (Octave == 2 && Notes[Note] == "A" ? ",loop,-1,loopsound,Loop.wav" : ""));
                    Wav(Folder("Tones"), Notes[Note] + Octave + ".wav", Of(Octave, Note), 8000);
                }
            }
            Wav(Folder("Tones"), "Loop.wav", 0x70, 8000);
            File.WriteAllLines(Path.Combine(Folder("Tones"), "Sound.lst"), Lines);
        }

        public static string Folder(string Name)
        {
            string Dir = Path.Combine(TestPiano.AppDir, "Sounds", Name);
            Directory.CreateDirectory(Dir);
            return Dir;
        }

        /// <summary>An 8 kHz, 8-bit mono WAV of Frames samples, all of them Value.</summary>
        public static void Wav(string Dir, string Name, byte Value, int Frames)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(Dir, Name))))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + Frames); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000);
                w.Write((short)1); w.Write((short)8); w.Write("data".ToCharArray()); w.Write(Frames);
                w.Write(Enumerable.Repeat(Value, Frames).ToArray());
            }
        }
    }

    /// <summary>
    /// Reads what the speaker stand-in (stubs/asound.conf) wrote: one file for each sound
    /// device that was opened, that is for each sound that started.
    /// </summary>
    public class Speaker
    {
        private static readonly string Output = Environment.GetEnvironmentVariable("SIMPLEPIANO_SPEAKER");
        private HashSet<string> mBefore;

        public Speaker()
        {
            mBefore = new HashSet<string>(Files());
        }

        private static string[] Files()
        {
            return Directory.GetFiles(Path.GetDirectoryName(Output), Path.GetFileName(Output) + "*");
        }

        private string[] New()
        {
            return Files().Where(f => !mBefore.Contains(f)).OrderBy(f => f).ToArray();
        }

        /// <summary>
        /// The first 64 KB of each sound: the stand-in plays at once, so that a looping sound
        /// writes without pause until it is stopped.
        /// </summary>
        public byte[] Played()
        {
            return New().SelectMany(f => File.ReadAllBytes(f).Take(65536)).ToArray();
        }

        public long Size()
        {
            return New().Sum(f => new FileInfo(f).Length);
        }

        /// <summary>Waits up to 3 s for each value to be heard.</summary>
        public bool Heard(params byte[] Values)
        {
            return TestPiano.Pump(() => Values.All(v => Played().Contains(v)), 3000);
        }

        public int Sounds()
        {
            return New().Length;
        }
    }
}
