using System;
using System.Collections.Generic;

namespace TwinTail.Effects
{
    public class IIRFilterEffect : Effect
    {
        float[] A;
        float[] B;
        float[] buffer;
        // The previous block's last two frames: inputs, then outputs.
        float[] history;
        public readonly float A1;
        public readonly float A2;
        public readonly float B0;
        public readonly float B1;
        public readonly float B2;

        public IIRFilterEffect(float a1, float a2, float b0, float b1, float b2)
        {
            this.A1 = a1;
            this.A2 = a2;
            this.B0 = b0;
            this.B1 = b1;
            this.B2 = b2;
            this.A = new float[] { a1, a2 };
            this.B = new float[] { b0, b1, b2 };
        }

        /// <summary>
        /// Sizes the copy buffer to the largest block; OnDoProcess resizes it when the block length
        /// differs.
        /// </summary>
        protected internal override void OnLockForProcess(LockedForProcessParameters[] inputParameters, LockedForProcessParameters[] outputParameters)
        {
            this.buffer = new float[inputParameters[0].MaxFrameCount];
        }

        /// <summary>
        /// Second-order IIR on each channel of the interleaved array, c = channels apart: y[i] =
        /// B0·x[i] + B1·x[i-c] + B2·x[i-2c] − A1·y[i-c] − A2·y[i-2c].
        /// </summary>
        protected internal override void OnDoProcess(float[] data, uint frames, uint channels)
        {
            int i, j, k, m, n, dataLength;
            int c = (int)channels;
            dataLength = data.Length;
            if (this.buffer.Length != dataLength)
                this.buffer = new float[dataLength];
            if (this.history == null || this.history.Length != 4 * c)
                this.history = new float[4 * c];
            // The inputs are copied first, because data is overwritten in place with outputs.
            data.CopyTo(this.buffer, 0);
            i = 0;
            if (0 < data.Length)
            {
                do
                {
                    k = 0;
                    m = i;
                    // Each output starts from zero; the input sample is held in buffer.
                    data[i] = 0;
                    do
                    {
                        // Terms before the start of the block come from the previous block.
                        data[i] = (m >= 0 ? buffer[m] : history[m + 2 * c]) * B[k] + data[i];
                        k = k + 1;
                        m = m - c;
                    }
                    while (k < 3);
                    j = 0;
                    n = i;
                    do
                    {
                        // Subtracts feedback from the channel's earlier outputs, in this block or the
                        // previous one.
                        data[i] = data[i] - A[j] * (n >= c ? data[n - c] : history[n + 3 * c]);
                        j = j + 1;
                        n = n - c;
                    }
                    while (j < 2);
                    i = i + 1;
                }
                while (i < data.Length);
            }
            // Keeps the last two frames for the next block, from the old history where this block
            // is shorter.
            for (m = 0; m < 2 * c; m++)
            {
                n = dataLength - 2 * c + m;
                this.history[m] = n >= 0 ? buffer[n] : history[m + dataLength];
                this.history[m + 2 * c] = n >= 0 ? data[n] : history[m + 2 * c + dataLength];
            }
        }

        /// <summary>
        /// cutoffFrequency is a fraction of the sample rate, e.g. 0.1 for 4410 Hz at 44100 Hz; it
        /// is prewarped with tan before the coefficients are computed.
        /// </summary>
        public static IIRFilterEffect LowPathFilter(float cutoffFrequency, float qualityFactor)
        {
            cutoffFrequency = (float)(Math.Tan(cutoffFrequency * Math.PI) / (Math.PI * 2));
            double denominator0, denominator1, numerator;
            float numeratorDivResult;
            double fcSquare = cutoffFrequency * (Math.PI * Math.PI) * cutoffFrequency;
            double omcq = (cutoffFrequency * (Math.PI * 2)) / qualityFactor;
            denominator1 = fcSquare * 4;
            denominator0 = omcq + 1 + denominator1;
            numeratorDivResult = (float)(denominator1 / denominator0);
            numerator = fcSquare * 8;
            // Arguments in order: A1, A2, B0, B1, B2, all divided by the same denominator; B0
            // equals B2 and B1 is twice B0.
            return new IIRFilterEffect(
                (float)((numerator - 2) / denominator0),
                (float)((1 - omcq + denominator1) / denominator0),
                numeratorDivResult,
                (float)(numerator / denominator0),
                numeratorDivResult);
        }
    }
}
