/*
 * Echo effect. It keeps copies of recent input blocks in a queue and adds the block from about
 * Delay milliseconds ago, scaled by FeedbackGain, to the current one. The queue is sized from the
 * input format in OnLockForProcess, so that call must come before the first OnDoProcess. The delay
 * is counted in whole blocks.
 */
using System;
using System.Collections.Generic;

namespace TwinTail.Effects
{
    public sealed class EchoEffect : Effect
    {
        /// <summary>
        /// Holds copies of the input blocks as they were before mixing, so each sound echoes once
        /// instead of recirculating.
        /// </summary>
        private Queue<float[]> delayData;
        private uint delaySize;

        public readonly int Delay;
        public readonly float FeedbackGain;
        public readonly float WetDryMix;

        /// <summary>
        /// delay はミリ秒。
        /// </summary>
        public EchoEffect(int delay, float feedbackGain, float wetDryMix)
        {
            this.Delay = delay;
            this.FeedbackGain = feedbackGain;
            this.WetDryMix = wetDryMix;
        }

        /// <summary>
        /// delaySize is the delay in samples over all channels, as OnDoProcess counts frames ×
        /// channels: samples per second × channels × Delay / 1000, e.g. 44100 × 2 × 500 / 1000 =
        /// 44100.
        /// </summary>
        protected internal sealed override void OnLockForProcess(LockedForProcessParameters[] inputParameters, LockedForProcessParameters[] outputParameters)
        {
            var param = inputParameters[0];
            WaveFormat format = param.Format;
            this.delaySize = (uint)((format.Channels * format.SamplesPerSecond) * Delay) / 1000;
            // Initial capacity is the number of blocks the delay spans plus 10. Example: 44100 /
            // 441 = 100 gives 110.
            this.delayData = new Queue<float[]>((int)(this.delaySize / (uint)param.MaxFrameCount) + 10);
        }

        protected internal sealed override void OnDoProcess(float[] data, uint frames, uint channels)
        {
            float[] queueData;
            float[] cache = new float[data.Length];
            data.CopyTo(cache, 0);
            this.delayData.Enqueue(cache);
            // The oldest block comes out once the queue holds more blocks than the delay spans.
            // Example: delaySize 44100 and 1024 frames × 2 channels give 44100 / 2048 = 21, so the
            // echo lags 21 blocks (43008 samples), not the exact delay.
            if ((uint)this.delayData.Count > this.delaySize / (frames * channels))
            {
                queueData = this.delayData.Dequeue();
            }
            else
            {
                // Until the queue fills, the echo is silence.
                queueData = new float[data.Length];
            }
            int i = 0;
            if (0 < data.Length)
            {
                do
                {
                    // Example: FeedbackGain 0.5 and WetDryMix 1 give (0.5·delayed + dry) / 1.5.
                    data[i] = (queueData[i] * this.FeedbackGain + data[i]) * (WetDryMix / (FeedbackGain + 1.0f));
                    i = i + 1;
                }
                while (i < data.Length);
            }
        }

    }
}
