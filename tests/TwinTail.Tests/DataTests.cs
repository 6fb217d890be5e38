using System;
using System.IO;
using TwinTail;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TwinTail.Tests
{
    public class DataTests
    {
        internal static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        // A WAV and an Ogg load into their AudioData with format, size and samples.
        [Fact]
        public void GetAudioData_LoadsWaveAndOgg()
        {
            AudioData wave = Util.GetAudioData(Data("tone.wav"));
            Assert.IsType<WaveData>(wave);
            Assert.Equal(1, wave.Format.Channels);
            Assert.Equal(22050, wave.Format.SamplesPerSecond);
            Assert.Equal(16, wave.Format.BitsPerSample);
            Assert.Equal(4410 * 2, wave.Size);
            Assert.True(BitConverter.ToInt16(wave.Data, 2 * 12) > 1000); // a quarter period into the sine

            AudioData ogg = Util.GetAudioData(Data("tone.ogg"));
            Assert.IsType<OggData>(ogg);
            Assert.Equal(2, ogg.Format.Channels);
            Assert.Equal(22050, ogg.Format.SamplesPerSecond);
            Assert.Equal(4410 * 4, ogg.Size);
            Assert.Equal(ogg.Size, ogg.Data.Length);
        }

        // Slip: the stream branch must hand the decoder the Ogg from its first byte.
        [Fact]
        public void GetAudioData_Stream_SniffsOggAndWave()
        {
            AudioData ogg = Util.GetAudioData(new MemoryStream(File.ReadAllBytes(Data("tone.ogg"))));
            Assert.IsType<OggData>(ogg);
            Assert.Equal(4410 * 4, ogg.Size);
            AudioData wave = Util.GetAudioData(new MemoryStream(File.ReadAllBytes(Data("tone.wav"))));
            Assert.Equal(4410 * 2, wave.Size);
            Assert.Throws<ArgumentException>(() => Util.GetAudioData(new MemoryStream(new byte[16])));
        }

        // Decoded Ogg as a Stream: length, read, seek, position; reading into an offset lands there.
        [Fact]
        public void OggDecodeStream_ReadsSeeksAndKeepsPosition()
        {
            byte[] all;
            using (var ogg = new OggDecodeStream(File.OpenRead(Data("tone.ogg"))))
            {
                Assert.Equal(4410 * 4, ogg.Length);
                all = new byte[ogg.Length + 100];
                Assert.Equal((int)ogg.Length, ogg.Read(all, 100, (int)ogg.Length));
                Assert.Equal(0, ogg.Read(all, 0, 10));

                ogg.Position = 4000;
                Assert.Equal(4000, ogg.Position);
                byte[] part = new byte[400];
                Assert.Equal(400, ogg.Read(part, 0, 400));
                Assert.Equal(4400, ogg.Position);
                Assert.Equal(Slice(all, 100 + 4000, 400), part);
                Assert.Equal(ogg.Length, ogg.Seek(0, SeekOrigin.End));
            }
        }

        // The looping stream goes back to its loop point at the end and keeps reading.
        [Fact]
        public void OggDecodeStream_Looping_ContinuesFromLoopPoint()
        {
            byte[] all = File.ReadAllBytes(Data("tone.ogg"));
            byte[] pcm = Util.GetAudioData(new MemoryStream(all)).Data;
            using (var ogg = new OggDecodeStream(new MemoryStream(all), 1000))
            {
                byte[] buffer = new byte[pcm.Length + 800];
                Assert.Equal(buffer.Length, ogg.Read(buffer, 0, buffer.Length));
                Assert.Equal(pcm, Slice(buffer, 0, pcm.Length));
                Assert.Equal(Slice(pcm, 1000 * 4, 800), Slice(buffer, pcm.Length, 800));
            }
        }

        // Blocks cover the data exactly, the last one holds all that remains; only
        // a request past the end fails.
        [Fact]
        public void AudioBufferSeeker_BlocksCoverDataAndSeek()
        {
            AudioData wave = Util.GetAudioData(Data("tone.wav"));
            var seeker = new AudioBufferSeeker(wave);
            var collected = new MemoryStream();
            bool succeed;
            do
            {
                AudioBuffer block = seeker.GetAudioBuffer(1000, out succeed);
                collected.Write(block.audioData, 0, block.AudioBytes);
            }
            while (succeed);
            Assert.Equal(wave.Data, collected.ToArray());
            Assert.Equal(wave.Size, seeker.Position);

            seeker.Seek(-100, SeekOrigin.End);
            Assert.Equal(wave.Size - 100, seeker.Position);
            AudioBuffer last = seeker.GetAudioBuffer(100, out succeed);
            Assert.True(succeed); // a request ending exactly at the end is filled
            Assert.Equal(100, last.AudioBytes);
            Assert.Equal(0, seeker.GetAudioBuffer(wave.Size, 10, out succeed).AudioBytes);
            Assert.False(succeed);
            Assert.Throws<ArgumentOutOfRangeException>(() => seeker.Seek(wave.Size, SeekOrigin.Begin));
            Assert.Equal(wave.Size, seeker.Position);
        }

        // Slips: a low-pass filter passes a steady level at unity gain instead of amplifying it, on
        // each channel of an interleaved block, with its history carried into the next block.
        [Fact]
        public void LowPassFilter_PassesSteadyLevelAtUnityGain()
        {
            var filter = TwinTail.Effects.IIRFilterEffect.LowPathFilter(0.05f, 0.7071f);
            filter.OnLockForProcess(new[] { new LockedForProcessParameters { MaxFrameCount = 2000 } }, new LockedForProcessParameters[0]);
            float[] data = new float[2000];
            for (int i = 0; i < data.Length; i++)
                data[i] = 0.5f;
            filter.OnDoProcess(data, 2000, 1);
            Assert.InRange(data[data.Length - 1], 0.49f, 0.51f);

            for (int block = 0; block < 2; block++)
            {
                for (int i = 0; i < data.Length; i++)
                    data[i] = i % 2 == 0 ? 0.5f : -0.5f;
                filter.OnDoProcess(data, 1000, 2);
            }
            Assert.InRange(data[0], 0.49f, 0.51f);
            Assert.InRange(data[1], -0.51f, -0.49f);
        }

        // Slip: the echo comes back after its delay, 10 ms being one 480-frame stereo block at 48000 Hz.
        [Fact]
        public void Echo_ReturnsAfterItsDelay()
        {
            var echo = new TwinTail.Effects.EchoEffect(10, 1, 2);
            var format = new WaveFormat { Channels = 2, SamplesPerSecond = 48000, BitsPerSample = 32 };
            echo.OnLockForProcess(new[] { new LockedForProcessParameters { Format = format, MaxFrameCount = 480 } }, new LockedForProcessParameters[0]);
            float[] block = new float[960];
            block[0] = 1;
            echo.OnDoProcess(block, 480, 2);
            echo.OnDoProcess(block = new float[960], 480, 2);
            Assert.Equal(1, block[0]);
        }

        internal static byte[] Slice(byte[] data, int start, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(data, start, part, 0, length);
            return part;
        }
    }
}
