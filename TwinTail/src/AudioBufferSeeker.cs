/*
 * Reads a PCM byte array held by the base AudioBuffer in chunks while keeping a read position. The
 * first GetAudioBuffer reads from that position, and each read moves the position forward by the
 * number of bytes it copied. Seek moves the position directly. Each returned chunk is a new
 * AudioBuffer with its own copy of the bytes.
 */
using System;
using System.IO;

namespace TwinTail
{
    public class AudioBufferSeeker : AudioBuffer
    {
        private int position;

        public AudioBufferSeeker(AudioData wave)
            : base(wave)
        { }

        public int Position
        {
            get
            {
                return position;
            }
        }

        public AudioBuffer GetAudioBuffer(int length, out bool succeed)
        {
            return this.GetAudioBuffer(this.position, length, out succeed);
        }

        /// <summary>
        /// Example: with 1000 data bytes, start 800 and length 400 set succeed to false and copy
        /// 200 bytes. A request that starts exactly at the end returns an empty buffer without
        /// moving the position.
        /// </summary>
        public AudioBuffer GetAudioBuffer(int start, int length, out bool succeed)
        {
            byte[] data = this.audioData;
            AudioBuffer buffer = new AudioBuffer();
            succeed = true;
            // When the request runs past the end, succeed becomes false and the rest of the data is
            // returned.
            if (data.Length < start + length)
            {
                succeed = false;
                length = data.Length - start;
                if (length == 0)
                    return buffer;
            }
            byte[] buf = new byte[length];
            buffer.audioData = buf;
            buffer.AudioBytes = length;
            Array.Copy(data, start, buf, 0, length);
            // The position grows by the copied length even when start differs from the current
            // position.
            this.position = this.position + length;
            return buffer;
        }

        public void Seek(int offset, SeekOrigin origin)
        {
            int seekpos = 0;
            if (origin == SeekOrigin.Begin)
            {
                seekpos = offset;
            }
            else if (origin == SeekOrigin.End)
            {
                seekpos = this.AudioBytes + offset;
            }
            else if (origin == SeekOrigin.Current)
            {
                seekpos = this.position + offset;
            }
            // Only 0 ≤ target < AudioBytes is accepted, so seeking to exactly the end is rejected.
            // Example: with 1000 bytes, Seek(0, End) gives 1000 and throws, and Seek(-100, End)
            // gives 900. On a throw the position is left unchanged.
            if (seekpos >= 0 && seekpos < this.AudioBytes)
            {
                this.position = seekpos;
            }
            else
            {
                throw new ArgumentOutOfRangeException("シーク場所が範囲外です");
            }
        }
    }
}
