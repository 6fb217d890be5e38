/*
 * Decodes an entire Ogg stream into memory as 16-bit PCM. The wave format comes from the decoder's
 * rate, bit depth and channel count. Reading is done with one Read call, and then the decoder
 * stream is closed. After construction the object holds only the decoded bytes.
 */
using System.IO;

namespace TwinTail
{
    public sealed class OggData : AudioData
    {
        private bool isDisposed;

        public OggData(Stream stream)
        {
            this.Initialize(new OggDecodeStream(stream));
        }

        public OggData(string path)
            : this(File.OpenRead(path))
        {
        }

        private void Initialize(OggDecodeStream oggStream)
        {
            format = new WaveFormat();
            format.SamplesPerSecond = oggStream.SamplesPerSecond;
            format.BitsPerSample = (short)oggStream.BitsPerSample;
            format.Channels = (short)oggStream.Channels;
            format.FormatTag = WaveFormatTag.Pcm;
            format.ChannelMask = oggStream.Channels;
            // Two bytes for each channel. Example: stereo gives 4, and at 44100 Hz the rate
            // becomes 176400 bytes per second.
            format.BlockAlignment = (short)(format.Channels << 1);
            format.AverageBytesPerSecond = format.BlockAlignment * format.SamplesPerSecond;
            byte[] buffer = new byte[(int)oggStream.Length];
            this.Data = buffer;
            oggStream.Read(buffer, 0, buffer.Length);
            // Size is the decoder's reported length, not the count that Read returned.
            this.Size = (int)oggStream.Length;
            oggStream.Close();
        }
    }
}
