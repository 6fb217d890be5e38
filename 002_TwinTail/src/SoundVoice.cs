using System;

namespace TwinTail
{
    public class SoundVoice : SourceVoice
    {
        private AudioBuffer playBuffer;
        public bool IsForcedStop;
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
