using System;

namespace TwinTail
{
    public class SoundVoice : SourceVoice
    {
        private AudioBuffer playBuffer;
        public bool IsForcedStop;

        public SoundVoice(AudioDevice device, string path)
            : this(device, Util.GetAudioData(path))
        {
        }

        private SoundVoice(AudioDevice device, AudioData data)
            : base(device, data.Format)
        {
            this.playBuffer = new AudioBuffer(data);
        }

        /// <summary>
        /// Plays the whole sound from the top; while it plays, a new start restarts it only when
        /// IsForcedStop is set.
        /// </summary>
        public override void Start()
        {
            if (this.IsPlaying)
            {
                if (!this.IsForcedStop)
                    return;
                this.Stop();
            }
            this.FlushSourceBuffers();
            this.SubmitSourceVoice(this.playBuffer);
            base.Start();
        }
        /// <summary>
        /// A one-shot sound stops as soon as its buffer ends.
        /// </summary>
        protected internal override void OnBufferEnd(IntPtr context)
        {
            raise_BufferEnd(this, context);
            this.Stop();
        }
    }
}
