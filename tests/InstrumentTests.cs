/*
 * Checks the three instrument classes against WAV files built in temporary folders. Each file is
 * filled with its own byte value, so the bytes Speaker records show which file played and how much
 * of it.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace SimplePiano.Tests
{
    public class InstrumentTests
    {
        /// <summary>
        /// Octave 2: C one-shot, D looping until stopped, E looping twice, F held 300 ms; no G;
        /// octave 3: C and Cs, which keys 8 and 14 reach from octave 2.
        /// </summary>
        static string Rules()
        {
            string Dir = Tones.Folder("Rules");
            File.WriteAllLines(Path.Combine(Dir, "Sound.lst"), new[] {
                "[2]", "C=c.wav", "D=d.wav,loop,-1,loopsound,dloop.wav", "E=e.wav,loop,2,loopsound,eloop.wav",
                "F=f.wav,minimumlength,300", "[3]", "C=c3.wav", "Cs=cs3.wav" });
            string[] Files = { "c", "d", "dloop", "e", "eloop", "f", "c3", "cs3" };
            for (int i = 0; i < Files.Length; i++)
            {
                // Bytes follow the array order: c 0x21, d 0x22, dloop 0x23, e 0x24, eloop 0x25, f
                // 0x26, c3 0x27, cs3 0x28.
                Tones.Wav(Dir, Files[i] + ".wav", (byte)(0x21 + i), 8000);
            }
            return Dir;
        }

        static int Count(Speaker Speaker, byte Value)
        {
            return Speaker.Played().Count(b => b == Value);
        }

        [Fact]
        public void CInstrumentPlaysWhatSoundLstSets()
        {
            string Dir = Rules();
            CInstrument Piano;
            // Sound.lst is only read, so that another reader may hold it open.
            using (File.OpenRead(Path.Combine(Dir, "Sound.lst")))
            {
                Piano = new CInstrument(Dir, 4);
            }

            Speaker Speaker = new Speaker();
            // Key 1 of octave 2 plays c.wav (0x21); keys 8 and 14 play octave 3's C (0x27) and Cs
            // (0x28).
            Piano.PlayNote(1, 2);
            Piano.PlayNote(8, 2);
            Piano.PlayNote(14, 2);
            Assert.True(Speaker.Heard(0x21, 0x27, 0x28));

            Speaker = new Speaker();
            int Voice = Piano.PlayNote(2, 2);
            // D plays d.wav and then its loop sound; more than 8000 bytes of 0x23, the 8000 passed
            // to Tones.Wav, shows the loop repeating.
            Assert.True(Speaker.Heard(0x22, 0x23));
            Assert.True(Count(Speaker, 0x23) > 8000);
            Piano.StopNote(Voice);
            // After StopNote and 500 ms for output to settle, the played size must stay fixed over
            // the next 500 ms.
            TestPiano.Pump(500);
            long Size = Speaker.Size();
            TestPiano.Pump(500);
            Assert.Equal(Size, Speaker.Size());

            Speaker = new Speaker();
            Piano.PlayNote(3, 2);
            TestPiano.Pump(1000);
            // E loops twice: between 6001 and 10000 bytes of 0x25 within a second, a bounded count
            // rather than an endless loop.
            Assert.InRange(Count(Speaker, 0x25), 6001, 10000);

            Stopwatch Held = Stopwatch.StartNew();
            Piano.PlayNote(4, 2);
            // minimumlength 300 makes PlayNote for F return no sooner than 300 ms.
            Assert.True(Held.ElapsedMilliseconds >= 300);

            Speaker = new Speaker();
            Piano.PlayNote(5, 2);
            TestPiano.Pump(1000);
            // G has no entry in octave 2, so nothing is played.
            Assert.Equal(0, Speaker.Sounds());
        }
    
        [Fact]
        public void CSoundListInstrumentReturnsTheVoiceOfALoopingNoteOnly()
        {
            string Dir = Rules();
            CSoundListInstrument Piano;
            using (File.OpenRead(Path.Combine(Dir, "Sound.lst")))
            {
                Piano = new CSoundListInstrument(Dir, 3);
            }
            Speaker Speaker = new Speaker();
            int Voice = Piano.PlayNote(2, 2);
            // The looping D gets voice 0; one-shot C and the absent G both return -1.
            Assert.Equal(0, Voice);
            Assert.True(Speaker.Heard(0x22));
            Piano.StopNote(Voice);
            TestPiano.Pump(500);
            long Size = Speaker.Size();
            TestPiano.Pump(500);
            Assert.Equal(Size, Speaker.Size());

            Assert.Equal(-1, Piano.PlayNote(1, 2));
            Assert.Equal(-1, Piano.PlayNote(5, 2));
            Assert.True(Piano.Exists(2, 1));
            Assert.False(Piano.Exists(2, 5));
            // Key 8 counts as absent here: this class does not reach into the next octave's
            // section.
            Assert.False(Piano.Exists(2, 8));
        }

        [Fact]
        public void CMemoryInstrumentPlaysNoteNOfItsOctaveFolderFromMemory()
        {
            string Dir = Path.Combine(Tones.Folder("Memory"), "2");
            Directory.CreateDirectory(Dir);
            for (int i = 1; i <= 14; i++)
            {
                // Note files are named 1.wav to 14.wav and filled with 0x41 to 0x4E, so note 3 is
                // 0x43.
                Tones.Wav(Dir, i + ".wav", (byte)(0x40 + i), 8000);
            }
            CMemoryInstrument Piano = new CMemoryInstrument(Tones.Folder("Memory"), 2);
            Speaker Speaker = new Speaker();
            // A one-shot note from memory returns -1, and the neighbouring file's 0x44 must not
            // sound.
            Assert.Equal(-1, Piano.PlayNote(3));
            Assert.True(Speaker.Heard(0x43));
            Assert.DoesNotContain((byte)0x44, Speaker.Played());

            // Another sound folder replaces the notes of the same octave.
            string Other = Path.Combine(Tones.Folder("Memory2"), "2");
            Directory.CreateDirectory(Other);
            for (int i = 1; i <= 14; i++)
            {
                Tones.Wav(Other, i + ".wav", (byte)(0x60 + i), 8000);
            }
            Piano.CurrentSound = Tones.Folder("Memory2");
            Speaker = new Speaker();
            // The same note 3 now plays the new folder's 0x63.
            Piano.PlayNote(3);
            Assert.True(Speaker.Heard(0x63));
        }
    }
}
