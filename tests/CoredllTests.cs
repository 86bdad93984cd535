/*
 * Drives the piano form through native calls: registered window messages sent straight to WndProc
 * act as two-finger zoom gestures, and libc descriptor calls capture what is written to standard
 * error about LEDs during a tap. The tests share the "Piano" collection, so they do not run in
 * parallel with the other form tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace SimplePiano.Tests
{
    [Collection("Piano")]
    public class CoredllTests
    {
        const int X = TestPiano.NormalX;

        [DllImport("coredll.dll")]
        static extern uint RegisterWindowMessage(string Name);

        [DllImport("libc")]
        static extern int dup(int fd);

        [DllImport("libc")]
        static extern int dup2(int fd, int fd2);

        [DllImport("libc")]
        static extern int open(string path, int flags, int mode);

        [DllImport("libc")]
        static extern int close(int fd);

        static IntPtr Point(int PX, int PY)
        {
            // Packs a point with Y in the high 16 bits and X in the low: PX 120, PY 3 gives 3 *
            // 65536 + 120 = 196728.
            return new IntPtr((PY << 16) | PX);
        }

        static void Zoom(TestPiano Piano, string Message, int Y1, int Y2)
        {
            // The second finger's point goes in the third argument and the first finger's in the
            // fourth.
            Piano.WndProc(Piano.Handle, RegisterWindowMessage(Message), Point(X, Y2), Point(X, Y1));
        }

        [Fact]
        public void TwoFingersPressMoveAndReleaseKeysThroughTheZoomMessages()
        {
            TestPiano Piano = TestPiano.Start();
            Speaker Speaker = new Speaker();
            // Two fingers on keys 1 and 3 press both keys and sound both notes at once.
            Zoom(Piano, "HTC_Zoom_Begin", TestPiano.KeyY(1), TestPiano.KeyY(3));
            Assert.True(Piano.KeyPressed(1) && Piano.KeyPressed(3));
            Assert.True(Speaker.Heard(Tones.Of(2, 0), Tones.Of(2, 4)));

            // Moving the second finger from key 3 to key 4 releases 3 and presses 4 while key 1
            // stays held.
            Zoom(Piano, "HTC_Zooming", TestPiano.KeyY(1), TestPiano.KeyY(4));
            Assert.True(Piano.KeyPressed(1) && !Piano.KeyPressed(3) && Piano.KeyPressed(4));
            // Y 20 lies off the keyboard, so the first finger's key is released.
            Zoom(Piano, "HTC_Zooming", 20, TestPiano.KeyY(4));
            Assert.True(!Piano.KeyPressed(1) && Piano.KeyPressed(4));

            // Ending the gesture releases every key still held, whatever the points.
            Zoom(Piano, "HTC_Zoom_End", 0, 0);
            Assert.False(Piano.KeyPressed(4));
            Piano.Close();
        }

        /// <summary>What the coredll stand-in reports of the LEDs while a key is tapped.</summary>
        static string[] LedLinesOfATap(TestPiano Piano)
        {
            string Log = Path.GetTempFileName();
            // A copy of descriptor 2 is kept so standard error can be put back after the tap.
            int Saved = dup(2);
            int Fd = open(Log, 0x241, 420);
            dup2(Fd, 2);
            Piano.Tap(X, TestPiano.KeyY(1));
            TestPiano.Pump(500);
            // Standard error is restored before the log is closed, so later writes do not go to a
            // closed descriptor.
            dup2(Saved, 2);
            close(Fd);
            close(Saved);
            return File.ReadAllLines(Log).Where(l => l.StartsWith("LED ")).ToArray();
        }

        [Fact]
        public void KeyPressesVibrateTheLedSetInSettingsOnlyWithVibrateChecked()
        {
            TestPiano Piano = TestPiano.Start();
            TestPiano.OpenSettings(Piano, Settings =>
            {
                Settings.VibrationLength = 100;
                Settings.VibrationIndex = 3;
                TestPiano.Choose(Settings, 1);
            });
            Assert.Equal(new[] { "LED 3: on", "LED 3: off" }, LedLinesOfATap(Piano));

            TestPiano.OpenSettings(Piano, Settings =>
            {
                Settings.VibrationLength = -1;
                TestPiano.Choose(Settings, 1);
            });
            // With VibrationLength -1 the same tap writes no LED line.
            Assert.Empty(LedLinesOfATap(Piano));
            Piano.Close();
        }
    }
}
