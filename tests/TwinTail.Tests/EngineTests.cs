using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TwinTail;
using TwinTail.Effects;
using Xunit;

namespace TwinTail.Tests
{
    /// <summary>
    /// Plays through FAudio; SDL's disk driver writes what the engine plays (32-bit float,
    /// stereo, 48000 Hz), which these tests measure.
    /// </summary>
    public class EngineTests
    {
        const int Rate = 48000;

        static float[] Capture(Action<AudioDevice> play)
        {
            AudioDevice.ReleaseAudioDevice();
            string file = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("SDL_AUDIODRIVER", "disk");
            Environment.SetEnvironmentVariable("SDL_DISKAUDIOFILE", file);
            try
            {
                play(AudioDevice.GetAudioDevice());
            }
            finally
            {
                AudioDevice.ReleaseAudioDevice();
                Environment.SetEnvironmentVariable("SDL_AUDIODRIVER", "dummy");
            }
            byte[] bytes = File.ReadAllBytes(file);
            File.Delete(file);
            float[] left = new float[bytes.Length / 8];
            for (int i = 0; i < left.Length; i++)
                left[i] = BitConverter.ToSingle(bytes, i * 8);
            return left;
        }

        /// <summary>Lengths in seconds of the runs of 10 ms windows whose peak is above 0.05.</summary>
        static List<double> Runs(float[] samples)
        {
            var runs = new List<double>();
            int windows = 0;
            for (int w = 0; w + Rate / 100 <= samples.Length; w += Rate / 100)
            {
                float peak = 0;
                for (int i = w; i < w + Rate / 100; i++)
                    peak = Math.Max(peak, Math.Abs(samples[i]));
                if (peak > 0.05f)
                    windows++;
                else if (windows > 0)
                {
                    runs.Add(windows / 100.0);
                    windows = 0;
                }
            }
            if (windows > 0)
                runs.Add(windows / 100.0);
            return runs;
        }

        static float Peak(float[] samples)
        {
            float peak = 0;
            foreach (float v in samples)
                peak = Math.Max(peak, Math.Abs(v));
            return peak;
        }

        /// <summary>Waits for the engine's next passes over the voice, 10 ms of sound each.</summary>
        static void WaitPasses(Voice voice, int count)
        {
            int passes = 0;
            VoiceStartEvent counter = (v, bytes) => Interlocked.Increment(ref passes);
            voice.VoiceProcessingPassStart += counter;
            var watch = Stopwatch.StartNew();
            while (passes < count && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(1);
            voice.VoiceProcessingPassStart -= counter;
        }

        static void WaitUntilStopped(SourceVoice voice)
        {
            var watch = Stopwatch.StartNew();
            while (voice.IsPlaying && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(5);
            Assert.False(voice.IsPlaying);
        }

        // One engine per GetAudioDevice until released, then a new one; a second release does nothing.
        [Fact]
        public void AudioDevice_OneEngineUntilReleased()
        {
            Environment.SetEnvironmentVariable("SDL_AUDIODRIVER", "dummy");
            AudioDevice first = AudioDevice.GetAudioDevice();
            Assert.Same(first, AudioDevice.GetAudioDevice());
            new SoundVoice(first, DataTests.Data("tone.wav")).Dispose();
            AudioDevice.ReleaseAudioDevice();
            AudioDevice.ReleaseAudioDevice();
            AudioDevice second = AudioDevice.GetAudioDevice();
            Assert.NotSame(first, second);
            AudioDevice.ReleaseAudioDevice();
        }

        // Plays once at its volume and stops itself; a forced restart plays it again from the top,
        // an unforced start while playing is ignored.
        [Fact]
        public void SoundVoice_PlaysOnce_ForcedStopRestarts()
        {
            float[] played = Capture(device =>
            {
                using (var voice = new SoundVoice(device, DataTests.Data("tone.wav")))
                {
                    voice.Volume = 0.5f;
                    voice.IsForcedStop = true;
                    voice.Start();
                    WaitPasses(voice, 10);
                    voice.Start();
                    WaitUntilStopped(voice);
                    Thread.Sleep(200);
                    voice.IsForcedStop = false;
                    voice.Start();
                    WaitPasses(voice, 10);
                    voice.Start();
                    WaitUntilStopped(voice);
                    Thread.Sleep(100);
                }
            });
            Assert.InRange(Peak(played), 0.24f, 0.26f);
            // The forced restart runs on past the 0.2 s sound; the unforced start plays it just once.
            List<double> runs = Runs(played);
            Assert.Equal(2, runs.Count);
            Assert.InRange(runs[0], 0.27, 0.33);
            Assert.InRange(runs[1], 0.18, 0.22);
        }

        // A loop keeps playing past the end until StopLoop; Resume pauses in place, Stop rewinds.
        [Fact]
        public void StreamVoice_LoopsUntilStopLoop_ResumeKeepsPlace()
        {
            uint paused = 0, afterPause = 0, afterStop = 0;
            float[] played = Capture(device =>
            {
                using (var voice = new StreamVoice(device, DataTests.Data("tone.ogg")))
                {
                    voice.LoopType = LoopType.Loop;
                    voice.Start();
                    WaitPasses(voice, 50);
                    Assert.True(voice.IsPlaying);
                    voice.StopLoop();
                    WaitUntilStopped(voice);
                    Thread.Sleep(200);

                    voice.Start();
                    WaitPasses(voice, 10);
                    voice.Resume();
                    paused = voice.Times;
                    Thread.Sleep(100);
                    afterPause = voice.Times;
                    voice.Start();
                    WaitPasses(voice, 5);
                    voice.Stop();
                    voice.Start();
                    WaitPasses(voice, 3);
                    afterStop = voice.Times;
                    voice.Stop();
                }
                // A loop shorter than one block stops instead of retrying without end.
                using (var voice = new StreamVoice(device, DataTests.Data("tone.ogg")) { LoopType = LoopType.Loop, LoopEnd = 100 })
                {
                    voice.Start();
                    WaitUntilStopped(voice);
                }
            });
            Assert.InRange(paused, 90u, 190u);
            Assert.Equal(paused, afterPause);
            // Kept, the place would be past paused + 50 ms.
            Assert.InRange(afterStop, 1u, paused);
            // The loop sounds on past the 0.2 s data without a gap.
            Assert.InRange(Runs(played)[0], 0.5, 0.72);
        }

        class Probe : Effect
        {
        }

        // An effect in the chain gets the float format and the voice's samples in place; a fade
        // follows its voice's Times.
        [Fact]
        public void Effects_ProcessThePlayingVoice()
        {
            LockedForProcessParameters locked = null;
            bool framesMatch = true;
            float[] halved = Capture(device =>
            {
                using (var voice = new SoundVoice(device, DataTests.Data("tone.wav")))
                {
                    var probe = new Probe();
                    probe.LockedForProces += (input, output) => locked = input[0];
                    probe.DoProcess += (data, frames, channels) =>
                    {
                        framesMatch &= data.Length == frames * channels;
                        for (int i = 0; i < data.Length; i++)
                            data[i] *= 0.5f;
                    };
                    voice.SetEffectChain(probe);
                    voice.Start();
                    WaitUntilStopped(voice);
                    Thread.Sleep(50);
                }
            });
            Assert.Equal(1, locked.Format.Channels);
            Assert.Equal(32, locked.Format.BitsPerSample);
            Assert.True(locked.MaxFrameCount > 0);
            Assert.True(framesMatch);
            Assert.InRange(Peak(halved), 0.24f, 0.26f);

            float[] faded = Capture(device =>
            {
                using (var voice = new StreamVoice(device, DataTests.Data("tone.ogg")))
                {
                    voice.SetEffectChain(new FadeEffect(voice) { FadeStart = 0, FadeEnd = 100, FadeStartGain = 1, FadeEndGain = 0 });
                    voice.Start();
                    WaitUntilStopped(voice);
                    Thread.Sleep(50);
                }
            });
            // The 0.2 s tone at 0.5 is above 0.05 only while the gain is above 0.1, the first 90 ms.
            Assert.InRange(Runs(faded)[0], 0.06, 0.12);
        }

        // A submix voice is made in the engine with its input channels and sample rate.
        [Fact]
        public void SubmixVoice_MadeWithItsInputFormat()
        {
            Environment.SetEnvironmentVariable("SDL_AUDIODRIVER", "dummy");
            AudioDevice device = AudioDevice.GetAudioDevice();
            try
            {
                using (var submix = new SubmixVoice(device, 1, 22050))
                {
                    Assert.Equal(1, submix.InputChannels);
                    Assert.Equal(22050u, submix.InputSampleRate);
                    submix.Volume = 0.5f;
                    Assert.Equal(0.5f, submix.Volume);
                }
            }
            finally
            {
                AudioDevice.ReleaseAudioDevice();
            }
        }
    }
}
