using System;
using System.IO;

namespace TwinTail
{
    public class StreamVoice : SourceVoice
    {
        private AudioBufferSeeker playBuffer;
        private AudioBuffer playingBuffer;
        private int time;


        public int LoopBegin;
        public int LoopEnd;
        public LoopType LoopType;

        public StreamVoice(AudioDevice device, string path)
            : this(device, Util.GetAudioData(path))
        {
        }

        private StreamVoice(AudioDevice device, AudioData data)
            : base(device, data.Format)
        {
            this.playBuffer = new AudioBufferSeeker(data);
        }
        

        /// <summary>
        /// Frees the previous block, then reads bytesRequired bytes from the current position.
        /// </summary>
        protected internal override void OnVoiceProcessingPassStart(int bytesRequired)
        {
            raise_VoiceProcessingPassStart(this, bytesRequired);
            if (this.playingBuffer != null)
            {
                this.playingBuffer.Dispose();
            }

            bool isSendBuffer;
            AudioBuffer buffer = this.playBuffer.GetAudioBuffer(bytesRequired, out isSendBuffer);
            this.playingBuffer = buffer;
            // A block is submitted only if the read filled it, or without looping holds the rest of
            // the data, and LoopEnd is zero or has not been passed.
            if ((isSendBuffer || this.LoopType == LoopType.Normal && buffer.AudioBytes > 0) && (this.LoopEnd == 0 || this.LoopEnd >= this.playBuffer.Position))
            {
                WaveFormat format = this.GetFormat();
                // Playback time in milliseconds, e.g. position 88200 at 176400 bytes per second
                // gives 500.
                this.time = (int)((ulong)(this.playBuffer.Position * 1000L) / (ulong)(format.BitsPerSample * format.Channels * format.SamplesPerSecond / 8));
                this.SubmitSourceVoice(buffer);
            }
            else
            {
                if (this.LoopType == LoopType.Normal || this.playBuffer.Position - buffer.AudioBytes == this.LoopBegin)
                {
                    // Non-looping playback stops here and rewinds through Stop, and so does a loop
                    // whose read from LoopBegin fails (LoopEnd before LoopBegin or less than one
                    // block after it), since a retry would fail the same way.
                    this.Stop();
                }
                else
                {
                    // Jumps to LoopBegin and retries.
                    this.playBuffer.Seek(this.LoopBegin, SeekOrigin.Begin);
                    this.OnVoiceProcessingPassStart(bytesRequired);
                }
            }
        }

        public override uint Times
        {
            get
            {
                return (uint)time;
            }
        }

        /// <summary>
        /// The loop ends at the next end of data or at LoopEnd.
        /// </summary>
        public void StopLoop()
        {
            this.LoopType = LoopType.Normal;
        }

        /// <summary>
        /// Stops the voice and rewinds to the start.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            this.playBuffer.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Calls the base Stop without rewinding, so the position is kept.
        /// </summary>
        public virtual void Resume()
        {
            base.Stop();
        }
    }
}
