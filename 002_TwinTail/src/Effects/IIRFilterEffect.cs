using System;
using System.Collections.Generic;

namespace TwinTail.Effects
{
    public class IIRFilterEffect : Effect
    {
        float[] A;
        float[] B;
        float[] buffer;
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
        /// Second-order IIR over the interleaved array: y[i] = B0·x[i] + B1·x[i-1] + B2·x[i-2] −
        /// A1·y[i-1] − A2·y[i-2].
        /// </summary>
        protected internal override void OnDoProcess(float[] data, uint frames, uint channels)
        {
            int j, k, m, n, dataLength, dataLength0;
            dataLength = data.Length;
            if (this.buffer.Length != dataLength)
                this.buffer = new float[dataLength];
            // The inputs are copied first, because data is overwritten in place with outputs.
            data.CopyTo(this.buffer, 0);
            dataLength0 = 0;
            if (0 < data.Length)
            {
                do
                {
                    k = 0;
                    m = dataLength0;
                    // Each output starts from zero; the input sample is held in buffer.
                    data[dataLength0] = 0;
                    do
                    {
                        // Terms before the start of the block are skipped, so the history starts
                        // at zero in every block.
                        if (k <= dataLength0)
                            data[dataLength0] = (float)(buffer[m] * B[k] + data[dataLength0]);
                        k = k + 1;
                        m = m - 1;
                    }
                    while (k < 3);
                    j = 0;
                    n = dataLength0;
                    do
                    {
                        // Subtracts feedback from outputs already computed earlier in this block.
                        if (n > 0)
                            data[dataLength0] = (float)(data[dataLength0] - A[j] * data[n - 1]);
                        j = j + 1;
                        n = n - 1;
                    }
                    while (j < 2);
                    dataLength0 = dataLength0 + 1;
                }
                while (dataLength0 < data.Length);
            }
            return;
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
