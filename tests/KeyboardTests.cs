/*
 * Drives the full piano form with touches at fixed screen points on the Default skin: toolbar
 * buttons at Y 16 and Y 48, and keys at TestPiano.KeyY positions. The form tests share the "Piano"
 * collection, so they run one at a time. SkinDataTests at the end reads skin files directly, with
 * no form.
 */
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace SimplePiano.Tests
{
    [Collection("Piano")]
    public class KeyboardTests
    {
        const int X = TestPiano.NormalX;

        [Fact]
        public void StartShowsTheStartScreenThenTheKeyboardOfTheDefaultSkin()
        {
            // Deleting the stored settings makes the program start with its defaults.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\SimplePiano", false);
            TestPiano Piano = new TestPiano();
            Piano.Show();
            // The first control is visible right after Show and must hide within 10 s once loading
            // ends.
            Assert.True(Piano.Controls[0].Visible);
            Assert.True(TestPiano.Pump(() => !Piano.Controls[0].Visible, 10000));
            Assert.Equal(new Rectangle(0, 0, 240, 320), Piano.Bounds);
            // Defaults: a 240x320 window, octave 2 selected and an instrument folder ending in
            // "Piano".
            Assert.True(Piano.OctavePressed(2));
            Assert.EndsWith("Piano", Piano.Instrument.CurrentSound);
            Assert.True(Piano.Visible);
            Piano.Close();
        }

        [Fact]
        public void TapPlaysTheKeysNoteAndReleaseStopsItsVoice()
        {
            TestPiano Piano = TestPiano.Start();
            Speaker Speaker = new Speaker();
            Piano.Down(X, TestPiano.KeyY(6));
            Assert.True(Piano.KeyPressed(6));
            // Pressing key 6 in octave 2 must make Tones.Of(2, 9) heard together with 0x70.
            Assert.True(Speaker.Heard(Tones.Of(2, 9), 0x70));
            Piano.Up(X, TestPiano.KeyY(6));
            Assert.False(Piano.KeyPressed(6));
            // Releasing must stop output: after 500 ms to settle, the size must not grow in the
            // next 500 ms.
            TestPiano.Pump(500);
            long Size = Speaker.Size();
            TestPiano.Pump(500);
            Assert.Equal(Size, Speaker.Size());
            Piano.Close();
        }

        [Fact]
        public void SlideMovesTheNoteToTheNextKeyAndOffTheKeyboardReleasesIt()
        {
            TestPiano Piano = TestPiano.Start();
            Piano.Down(X, TestPiano.KeyY(1));
            // A fresh Speaker here means only the note started by the slide is checked.
            Speaker Speaker = new Speaker();
            Piano.Slide(X, TestPiano.KeyY(2));
            Assert.False(Piano.KeyPressed(1));
            Assert.True(Piano.KeyPressed(2));
            Assert.True(Speaker.Heard(Tones.Of(2, 2)));
            // Y 20 is above the keys, so sliding there releases key 2 without pressing another.
            Piano.Slide(X, 20);
            Assert.False(Piano.KeyPressed(2));
            Piano.Close();
        }

        [Fact]
        public void OctaveButtonsSwitchTheOctaveThatKeysPlay()
        {
            TestPiano Piano = TestPiano.Start();
            // (120, 16) selects octave 3 and (24, 16) octave 1; only one octave button shows
            // pressed at a time.
            Piano.Tap(120, 16);
            Assert.True(Piano.OctavePressed(3));
            Assert.False(Piano.OctavePressed(2));
            Speaker Speaker = new Speaker();
            Piano.Tap(X, TestPiano.KeyY(1));
            Assert.True(Speaker.Heard(Tones.Of(3, 0)));
            Piano.Tap(24, 16);
            Assert.True(Piano.OctavePressed(1));
            Assert.False(Piano.OctavePressed(3));
            Piano.Tap(X, TestPiano.KeyY(1));
            Assert.True(Speaker.Heard(Tones.Of(1, 0)));
            Piano.Close();
        }

        [Fact]
        public void ChordButtonsPlayMajorAndMinorTriadsAndToggle()
        {
            TestPiano Piano = TestPiano.Start();
            Piano.Tap(30, 48);
            Assert.True(Piano.ButtonPressed("ChordMajor"));
            Speaker Speaker = new Speaker();
            Piano.Down(X, TestPiano.KeyY(1));
            // With ChordMajor on, key 1 also presses keys 3 and 5, and the release lifts all
            // three.
            Assert.True(Piano.KeyPressed(1) && Piano.KeyPressed(3) && Piano.KeyPressed(5));
            Assert.True(Speaker.Heard(Tones.Of(2, 0), Tones.Of(2, 4), Tones.Of(2, 7)));
            Piano.Up(X, TestPiano.KeyY(1));
            Assert.False(Piano.KeyPressed(1) || Piano.KeyPressed(3) || Piano.KeyPressed(5));

            // (90, 48) turns ChordMinor on and ChordMajor off; the minor third is key 10, heard as
            // Tones.Of(2, 3).
            Piano.Tap(90, 48);
            Assert.False(Piano.ButtonPressed("ChordMajor"));
            Assert.True(Piano.ButtonPressed("ChordMinor"));
            Speaker = new Speaker();
            Piano.Down(X, TestPiano.KeyY(1));
            Assert.True(Piano.KeyPressed(1) && Piano.KeyPressed(10) && Piano.KeyPressed(5));
            Assert.True(Speaker.Heard(Tones.Of(2, 0), Tones.Of(2, 3), Tones.Of(2, 7)));
            Piano.Up(X, TestPiano.KeyY(1));
            Assert.False(Piano.KeyPressed(1) || Piano.KeyPressed(10) || Piano.KeyPressed(5));
            // A chord slid off the keyboard and released there must still release all three keys.
            Piano.Down(X, TestPiano.KeyY(1));
            Piano.Slide(X, 20);
            Piano.Up(X, 20);
            Assert.False(Piano.KeyPressed(1) || Piano.KeyPressed(10) || Piano.KeyPressed(5));

            // A second tap on the same chord button turns it off, so key 1 plays alone.
            Piano.Tap(90, 48);
            Assert.False(Piano.ButtonPressed("ChordMinor"));
            Piano.Down(X, TestPiano.KeyY(1));
            Assert.False(Piano.KeyPressed(3));
            Piano.Close();
        }

        [Fact]
        public void TouchesWhileTheStartScreenLoadsHitNoKey()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\SimplePiano", false);
            // The loader waits for this thread, which does not pump yet, to read the bounds.
            TestPiano Piano = new TestPiano();
            // Touches are sent once mPiano exists but before Show, while the start screen is still
            // loading.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Piano.Field<object>("mPiano") != null, 10000));
            Piano.Down(X, TestPiano.KeyY(1));
            Piano.Slide(X, TestPiano.KeyY(2));
            Piano.Up(X, TestPiano.KeyY(2));
            Piano.Show();
            Assert.True(TestPiano.Pump(() => !Piano.Controls[0].Visible, 10000));
            // None of those early touches may leave a key pressed after loading ends.
            Assert.False(Piano.KeyPressed(1) || Piano.KeyPressed(2));
            Piano.Close();
        }

        [Fact]
        public void ASkinWithBothMinorChordButtonsLoadsAndItsMinor7ButtonWorks()
        {
            string Default = Path.Combine(TestPiano.AppDir, "Skins", "Default");
            string Minor7 = Path.Combine(TestPiano.AppDir, "Skins", "Minor7");
            Directory.CreateDirectory(Minor7);
            foreach (string Image in Directory.GetFiles(Default, "*.png"))
            {
                File.Copy(Image, Path.Combine(Minor7, Path.GetFileName(Image)), true);
            }
            // Narrows ChordMinor to x 60..89 and adds ChordMinor7 at 90..119 with its own image
            // entry, keeping every other Default entry and image.
            File.WriteAllText(Path.Combine(Minor7, "Minor7.skn"), File.ReadAllText(Path.Combine(Default, "Default.skn"))
                .Replace("ChordMinor=60,32,60,32", "ChordMinor=60,32,30,32\nChordMinor7=90,32,30,32\nChodeMinor7Image=ChordMinorUp.png,ChordMinorDown.png"));
            TestPiano Piano = TestPiano.Start();
            string Message = null;
            // Message stays null unless an "Error loading skin" window opens, which the handler
            // records and closes.
            System.Windows.Forms.Timer Error = TestPiano.WhenOpen("Error loading skin", f => { Message = f.Text; f.Close(); });
            TestPiano.OpenSettings(Piano, Settings => { Settings.Skin = "Minor7"; TestPiano.Choose(Settings, 1); });
            Error.Stop();
            Assert.Null(Message);
            // X 105 falls in ChordMinor7's 90..119, so that button, not ChordMinor, is pressed;
            // its chord also holds keys 1, 10 and 5.
            Piano.Tap(105, 48);
            Assert.True(Piano.ButtonPressed("ChordMinor7"));
            Assert.False(Piano.ButtonPressed("ChordMinor"));
            Piano.Down(X, TestPiano.KeyY(1));
            Assert.True(Piano.KeyPressed(1) && Piano.KeyPressed(10) && Piano.KeyPressed(5));
            Piano.Close();
        }

        [Fact]
        public void QuitClosesTheProgram()
        {
            TestPiano Piano = TestPiano.Start();
            Piano.Tap(210, 48);
            // Tapping (210, 48) must close and dispose the form.
            Assert.True(Piano.IsDisposed);
        }

        [Fact]
        public void ASkinThatDoesNotFitShowsTheErrorAndTheOldSkinStays()
        {
            string Small = Path.Combine(TestPiano.AppDir, "Skins", "Small");
            Directory.CreateDirectory(Small);
            // A skin with only a 120x160 Display fails to load on the 240x320 screen.
            File.WriteAllText(Path.Combine(Small, "Small.skn"), "Display=0,0,120,160\n");
            TestPiano Piano = TestPiano.Start();
            string Message = null;
            TestPiano.WhenOpen("Error loading skin", f => { Message = f.Text; f.Close(); });
            TestPiano.OpenSettings(Piano, Settings => { Settings.Skin = "Small"; TestPiano.Choose(Settings, 1); });
            Assert.Equal("Error loading skin", Message);
            // After the error the old skin stays active and keys still respond.
            Assert.Equal("Default", Piano.Field<string>("mSkinName"));
            Piano.Down(X, TestPiano.KeyY(2));
            Assert.True(Piano.KeyPressed(2));
            Piano.Close();
        }
    }

    public class SkinDataTests
    {
        /// <summary>
        /// Takes file names and contents in pairs, writes them to a new random temp folder and
        /// returns the folder with a trailing separator.
        /// </summary>
        static string Folder(params string[] Files)
        {
            string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Dir);
            for (int i = 0; i < Files.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(Dir, Files[i]), Files[i + 1]);
            }
            return Dir + Path.DirectorySeparatorChar;
        }

        [Fact]
        public void EntriesAreReadAndAMissingOneThrowsOrGivesNull()
        {
            // The comment line and blank line are skipped; KeyImage yields its two trimmed values.
            CSkinData Skin = new CSkinData(Folder("a.skn", "# comment\n\nDisplay=0,0,240,320\nKeyImage=up.png,down.png\n"), new Size(240, 320));
            Assert.Equal(new Rectangle(0, 0, 240, 320), Skin.GetRectangle("Display"));
            Assert.Equal(new[] { "up.png", "down.png" }, Skin.GetStrings("KeyImage"));
            Assert.Null(Skin.TryGetStrings("Quit"));
            // GetStrings and GetRectangle throw for a missing name where TryGetStrings gives null.
            Assert.ThrowsAny<System.Exception>(() => Skin.GetStrings("Quit"));
            Assert.ThrowsAny<System.Exception>(() => Skin.GetRectangle("Quit"));
        }

        [Fact]
        public void TheFileWhoseDisplayHasTheSizeIsChosenElseTheFirst()
        {
            string Dir = Folder("a.skn", "Display=0,0,240,320\n", "b.skn", "Display=0,0,480,640\n");
            // A 480x640 display picks b.skn, 240x320 picks a.skn, and 100x100 matches neither, so
            // the first file, a.skn, is used.
            Assert.Equal(new Size(480, 640), new CSkinData(Dir, new Size(480, 640)).GetRectangle("Display").Size);
            Assert.Equal(new Size(240, 320), new CSkinData(Dir, new Size(240, 320)).GetRectangle("Display").Size);
            Assert.Equal(new Size(240, 320), new CSkinData(Dir, new Size(100, 100)).GetRectangle("Display").Size);
        }
    }
}
