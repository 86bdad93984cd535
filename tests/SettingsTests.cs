/*
 * Tests for the settings dialog. Each test seeds the registry through TestPiano.Start and opens
 * the dialog with a tap. A callback runs once the dialog is open: it reads or sets the dialog's
 * private controls through reflection and closes the dialog with Cancel (0) or Ok (1). The
 * callback copies values into locals, and the assertions check them only after OpenSettings
 * returns.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SimplePiano.Tests
{
    /// <summary>
    /// This collection's fixture saves the program's key and the HTC keys before the first test and
    /// puts them back after the last one, because these tests write both.
    /// </summary>
    [Collection("Piano")]
    public class SettingsTests
    {
        const int X = TestPiano.NormalX;

        /// <summary>
        /// This walks up the base types until it finds a private field with this name, so the names
        /// must match the form's own field names.
        /// </summary>
        static T Get<T>(SettingsForm Settings, string Name)
        {
            return TestPiano.Private<T>(Settings, Name);
        }

        static void ShowTab(SettingsForm Settings, string Tab)
        {
            // Test four selects another tab and then comes back, so the multitouch tab is selected
            // anew before its controls are read again.
            Get<TabControl>(Settings, "tabControl").SelectedTab = Get<TabPage>(Settings, Tab);
        }

        [Fact]
        public void SettingsListsSoundsAndSkinsAndShowsTheDeviceValuesInUse()
        {
            // Start writes VibrateLength 120, VibrationLedIndex 2, Polyphony 5 and Sound "Tones"
            // to the registry, which is why the dialog is expected to show 120, 2 and 5.
            TestPiano Piano = TestPiano.Start(VibrateLength: 120, Led: 2);
            SettingsForm Shown = null;
            string[] Sounds = null, Skins = null;
            TestPiano.OpenSettings(Piano, Settings =>
            {
                Shown = Settings;
                Sounds = Get<ListBox>(Settings, "lbSounds").Items.Cast<string>().ToArray();
                Skins = Get<ListBox>(Settings, "lbSkins").Items.Cast<string>().ToArray();
                // Cancel closes the dialog, but Shown still refers to the form, so its fields can
                // be read after it closes.
                TestPiano.Choose(Settings, 0);
            });
            Assert.Contains("Piano", Sounds);
            Assert.Contains("Tones", Sounds);
            Assert.Contains("Default", Skins);
            Assert.Equal("Tones", Shown.Sound);
            Assert.Equal("Default", Shown.Skin);
            Assert.Equal("120", Get<TextBox>(Shown, "tbVibrationLength").Text);
            Assert.True(Get<CheckBox>(Shown, "cbVibrate").Checked);
            Assert.Equal("2", Get<TextBox>(Shown, "tbVibrationIndex").Text);
            Assert.Equal("5", Get<TextBox>(Shown, "tbPolyphony").Text);
            Assert.Equal("4.0", Get<Label>(Shown, "lblVersion").Text);
            Piano.Close();
        }

        [Fact]
        public void OkAppliesAndKeepsTheSettingsAndCancelAppliesNothing()
        {
            // In the Second folder, octave 2's C is low.wav, and every sample in that file is
            // 0x05. Hearing 0x05 therefore proves that Second is the sound in use.
            string Second = Tones.Folder("Second");
            System.IO.File.WriteAllText(System.IO.Path.Combine(Second, "Sound.lst"), "[2]\nC=low.wav\n");
            Tones.Wav(Second, "low.wav", 0x05, 8000);
            TestPiano Piano = TestPiano.Start();
            TestPiano.OpenSettings(Piano, Settings =>
            {
                Settings.Sound = "Second";
                Settings.PolyphonyCount = 3;
                TestPiano.Choose(Settings, 1);
            });
            Assert.Equal(3, Piano.Instrument.Polyphony);
            Speaker Speaker = new Speaker();
            // KeyY(1) = 80 + 32 × 0 = 80, so the tap lands at (200, 80).
            Piano.Tap(X, TestPiano.KeyY(1));
            Assert.True(Speaker.Heard(0x05));

            TestPiano.OpenSettings(Piano, Settings =>
            {
                Settings.Sound = "Tones";
                Settings.PolyphonyCount = 7;
                // Cancel must discard both changes, so the instrument keeps Second and polyphony
                // 3.
                TestPiano.Choose(Settings, 0);
            });
            Assert.EndsWith("Second", Piano.Instrument.CurrentSound);
            Assert.Equal(3, Piano.Instrument.Polyphony);

            Piano.Tap(210, 48);
            // The new form is created without Start, so the registry is not rewritten. It must
            // come up with the values that Ok kept.
            Piano = new TestPiano();
            Piano.Show();
            // Pump gives up after 10 s and returns false, which fails the assertion.
            Assert.True(TestPiano.Pump(() => !Piano.Controls[0].Visible, 10000));
            Assert.Equal(3, Piano.Instrument.Polyphony);
            Assert.EndsWith("Second", Piano.Instrument.CurrentSound);
            Piano.Close();
        }

        [Fact]
        public void PolyphonyTrackbarAndTextStayInStepAndTypedValuesAreClamped()
        {
            TestPiano Piano = TestPiano.Start();
            string[] Seen = new string[3];
            TestPiano.OpenSettings(Piano, Settings =>
            {
                ShowTab(Settings, "tpMultitouch");
                TrackBar Bar = Get<TrackBar>(Settings, "tkbPolyphony");
                TextBox Text = Get<TextBox>(Settings, "tbPolyphony");
                // Setting the bar to 7 must copy "7" into the text box.
                Bar.Value = 7;
                Seen[0] = Text.Text;
                Text.Focus();
                // The typed value 50 is clamped to 10 and 0 is clamped to 1, and the bar follows
                // the text each time. This gives "10/10" and "1/1".
                Text.Text = "50";
                Seen[1] = Text.Text + "/" + Bar.Value;
                Text.Text = "0";
                Seen[2] = Text.Text + "/" + Bar.Value;
                TestPiano.Choose(Settings, 0);
            });
            Assert.Equal(new[] { "7", "10/10", "1/1" }, Seen);
            Piano.Close();
        }

        [Fact]
        public void PinchSettingsWorkWithTheTouchDriversKeysAndShowNAWithout()
        {
            TestPiano Piano = TestPiano.Start();
            string Shown = null;
            bool[] Before = null, Registered = null;
            TestPiano.OpenSettings(Piano, Settings =>
            {
                ShowTab(Settings, "tpMultitouch");
                Shown = Get<TextBox>(Settings, "tbInterval").Text;
                Before = Enabled(Settings);
                TestPiano.Choose(Settings, 0);
            });
            // Before the TouchGL key exists, the interval shows N/A and all four controls are
            // disabled.
            Assert.Equal("N/A", Shown);
            Assert.Equal(new[] { false, false, false, false }, Before);

            // Mono keeps a deleted key in this process: the keys are made after the check
            // without them; SavedSettings puts them back as they were after the last test.
            RegistryKey TouchGL = Registry.LocalMachine.CreateSubKey(@"Software\HTC\TouchGL");
            // Interval 300 with no ProcName means the program is not registered yet. The expected
            // flags are therefore box and Register enabled, Unregister and Set disabled.
            TouchGL.SetValue("PinchFingerInterval", 300);
            TouchGL.CreateSubKey(@"Pinch\WhiteList\SimplePiano").DeleteValue("ProcName", false);
            TouchGL.Close();
            TestPiano.OpenSettings(Piano, Settings =>
            {
                ShowTab(Settings, "tpMultitouch");
                Shown = Get<TextBox>(Settings, "tbInterval").Text;
                Before = Enabled(Settings);
                // Answer arms the watcher for the message box before clicking, so the box that the
                // click opens gets closed.
                Answer(() => Get<Button>(Settings, "btnRegisterMT").PerformClick());
                ShowTab(Settings, "tpSound");
                ShowTab(Settings, "tpMultitouch");
                Registered = Enabled(Settings);
                Get<TextBox>(Settings, "tbInterval").Text = "250";
                Answer(() => Get<Button>(Settings, "btnSet").PerformClick());
                // Neither -5 nor N/A may replace the stored interval, so 250 is expected in the
                // registry afterwards.
                Get<TextBox>(Settings, "tbInterval").Text = "-5";
                Answer(() => Get<Button>(Settings, "btnSet").PerformClick());
                Get<TextBox>(Settings, "tbInterval").Text = "N/A";
                Answer(() => Get<Button>(Settings, "btnSet").PerformClick());
                TestPiano.Choose(Settings, 0);
            });
            Assert.Equal("300", Shown);
            Assert.Equal(new[] { true, true, false, false }, Before);
            Assert.Equal(new[] { true, false, true, true }, Registered);
            // Register writes ProcName as SimplePiano.exe under the whitelist key.
            Assert.Equal("SimplePiano.exe", Registry.LocalMachine.OpenSubKey(@"Software\HTC\TouchGL\Pinch\WhiteList\SimplePiano").GetValue("ProcName"));
            Assert.Equal(250, Registry.LocalMachine.OpenSubKey(@"Software\HTC\TouchGL").GetValue("PinchFingerInterval"));

            TestPiano.OpenSettings(Piano, Settings =>
            {
                ShowTab(Settings, "tpMultitouch");
                Answer(() => Get<Button>(Settings, "btnUnregisterMT").PerformClick());
                TestPiano.Choose(Settings, 0);
            });
            // Unregister removes only the ProcName value; the whitelist key must still exist for
            // OpenSubKey here to return it.
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\HTC\TouchGL\Pinch\WhiteList\SimplePiano").GetValue("ProcName"));

            Piano.Close();
        }

        /// <summary>Interval box, Register, Unregister and Set.</summary>
        static bool[] Enabled(SettingsForm Settings)
        {
            // The flags come back in this order, which is the order the test arrays compare
            // against.
            return new[] { "tbInterval", "btnRegisterMT", "btnUnregisterMT", "btnSet" }.Select(c => Get<Control>(Settings, c).Enabled).ToArray();
        }

        /// <summary>Runs a click whose message box the program shows, and closes that box.</summary>
        static void Answer(System.Action Click)
        {
            // WhenOpen checks every 50 ms for a visible form titled SimplePiano and stops its
            // timer once it has closed one.
            TestPiano.WhenOpen("SimplePiano", Box => Box.Close());
            Click();
        }
    }
}
