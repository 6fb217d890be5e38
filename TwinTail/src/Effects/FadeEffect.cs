namespace TwinTail.Effects
{
    public sealed class FadeEffect : Effect
    {
        private Voice voice;
        public uint FadeStart;
        public uint FadeEnd;
        public float FadeStartGain;
        public float FadeEndGain;

        public FadeEffect(Voice voice)
        {
            this.Voice = voice;
        }

        public Voice Voice
        {
            get
            {
                return this.voice;
            }
            private set
            {
                this.voice = value;
            }
        }

        /// <summary>
        /// Applies one gain to the whole block, chosen from the voice's Times value.
        /// </summary>
        protected internal sealed override void OnDoProcess(float[] data, uint frames, uint channels)
        {
            uint currentTime = this.voice.Times;
            uint fadeEnd = this.FadeEnd;
            float rate;
            // Before FadeStart the start gain is used, from FadeEnd on the end gain, and in between
            // a linear blend, e.g. start 0, end 1000, time 250 gives a quarter of the way from the
            // start gain to the end gain.
            if (fadeEnd <= currentTime)
            {
                rate = this.FadeEndGain;
            }
            else
            {
                uint fadeStart = this.FadeStart;
                if (currentTime < fadeStart)
                {
                    rate = this.FadeStartGain;
                }
                else
                {
                    rate = (this.FadeEndGain - this.FadeStartGain) / (fadeEnd - fadeStart) * (currentTime - fadeStart) + this.FadeStartGain;
                }
            }
            int i = 0;
            if (0 < data.Length)
            {
                do
                {
                    data[i] = data[i] * rate;
                    i++;
                } while (i < data.Length);
            }
        }
    }
}
