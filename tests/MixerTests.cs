/*
 * Checks the mixer's track timing, volume, stop, restart and clear by capturing console output and
 * polling it for expected lines. Each test gets a fresh mixer, a fresh temporary directory of
 * generated silent WAV files and a redirected Console.Out, which Dispose puts back. Timed checks
 * rely on WaitFor polling with a three-second cap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace PCAudioMixer.Tests
{
    /// <summary>
    /// The mixer's jobs as MainWindow calls them, read from the WMPLib stand-in's console lines.
    /// </summary>
    public class MixerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly StringBuilder output = new StringBuilder();
        readonly TextWriter writer;
        readonly TextWriter console = Console.Out;
        readonly PCAudioMixerInterface mixer = new PCAudioMixerInterface();

        public MixerTests()
        {
            Directory.CreateDirectory(dir);
            // The synchronized writer locks itself, so Count takes the same lock to read.
            writer = TextWriter.Synchronized(new StringWriter(output));
            Console.SetOut(writer);
        }

        public void Dispose()
        {
            // Clear runs while the console is still captured, so any lines it writes go to the
            // buffer and not to the real console.
            mixer.clear();
            Console.SetOut(console);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes a silent 8 kHz, 8-bit mono WAV file of the given length.
        /// </summary>
        string Wav(string name, double seconds)
        {
            string path = Path.Combine(dir, name);
            // One byte per sample at 8000 samples a second, so 2 s gives 16000 data bytes.
            int size = (int)(seconds * 8000);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + size); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // The fmt chunk: size 16, PCM, one channel, 8000 Hz, 8000 bytes a second, block
                // align 1, 8 bits.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
                // For 8-bit PCM the value 128 is the midpoint, which is silence.
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(size); w.Write(Enumerable.Repeat((byte)128, size).ToArray());
            }
            return path;
        }

        int Count(string text)
        {
            lock (writer)
            {
                // Counts matching lines, not matches, so two hits on one line count once.
                return output.ToString().Split('\n').Count(line => line.Contains(text));
            }
        }

        void WaitFor(string text, int times = 1)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (Count(text) < times && clock.ElapsedMilliseconds < 3000)
                Thread.Sleep(10);
            // The message carries the whole buffer, so a failure shows every line that was
            // written.
            Assert.True(Count(text) >= times, "no line: " + text + "\n" + output);
        }

        [Fact]
        public void GetDurationGivesTheLengthInSecondsAndThrowsForAMissingFile()
        {
            // Compared to three decimal places, so a 2 s file must report 2.000.
            Assert.Equal(2, mixer.getDuration(Wav("a.wav", 2)), 3);
            Assert.ThrowsAny<Exception>(() => mixer.getDuration(Path.Combine(dir, "missing.wav")));
        }

        [Fact]
        public void PlayStartsEachTrackAtItsStartWithItsVolume()
        {
            string a = Wav("a.wav", 2), b = Wav("b.wav", 2), c = Wav("c.wav", 5);
            mixer.AddMedia(a, 0, 40);
            mixer.AddMedia(b, 1, 60);
            // An offset of -3 is expected to start c at once and seek 3 s into it, while b at
            // offset 1 waits about a second.
            mixer.AddMedia(c, -3, 80);
            Stopwatch clock = Stopwatch.StartNew();
            mixer.play();
            WaitFor("playing " + a + " from 0 s at volume 40");
            WaitFor("playing " + c + " from 0 s at volume 80");
            WaitFor(c + " seeks to 3 s");
            Assert.True(clock.ElapsedMilliseconds < 500);
            Assert.Equal(0, Count("playing " + b));
            WaitFor("playing " + b + " from 0 s at volume 60");
            Assert.True(clock.ElapsedMilliseconds >= 950);
        }

        [Fact]
        public void ChangeVolumeChangesEveryTrackOrTheFirstWithTheName()
        {
            string a = Wav("a.wav", 2), b = Wav("b.wav", 2);
            mixer.AddMedia(a, 0, 50);
            mixer.AddMedia(a, 0, 50);
            mixer.AddMedia(b, 0, 50);
            mixer.changeVolume(70);
            // Only one of the two tracks named a is expected to drop to 20; the other keeps the 70
            // set just before.
            mixer.changeVolume(a, 20);
            mixer.play();
            WaitFor("playing " + a + " from 0 s at volume 20");
            WaitFor("playing " + a + " from 0 s at volume 70");
            WaitFor("playing " + b + " from 0 s at volume 70");
        }

        [Fact]
        public void StopEndsEveryTrackRestartPlaysThemAgainAndClearEmptiesTheQueue()
        {
            string a = Wav("a.wav", 2), b = Wav("b.wav", 2);
            mixer.AddMedia(a, 0, 50);
            mixer.AddMedia(b, 1, 50);
            mixer.stop();
            mixer.play();
            WaitFor("playing " + a);
            mixer.stop();
            Assert.Equal(1, Count("closed " + a));
            // Waits past b's one-second offset to show that stop also cancels starts that are
            // still pending.
            Thread.Sleep(1200);
            Assert.Equal(0, Count("playing " + b));
            mixer.restart();
            // Two lines are needed because the first play's line is still in the buffer.
            WaitFor("playing " + a, 2);
            mixer.clear();
            Assert.Equal(0, mixer.audioCount);
        }
    }
}
