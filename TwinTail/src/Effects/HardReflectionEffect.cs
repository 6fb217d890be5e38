/*
 * Reflection effect. For each sample index it keeps a running value that decays by ReflectionRate
 * every block and adds the new input at that index.
 */
namespace TwinTail.Effects
{
    public sealed class HardReflectionEffect : Effect
    {
        float[] reverbData;
        public readonly float ReflectionRate;

        public HardReflectionEffect(float reflectionRate)
        {
            this.ReflectionRate = reflectionRate;
            this.reverbData = new float[0];
        }

        protected internal sealed override void OnDoProcess(float[] data, uint frames, uint channels)
        {
            int i;
            int reflectionLength = data.Length;
            if (reflectionLength > this.reverbData.Length)
                reverbData = new float[reflectionLength];
            i = 0;
            if (0 < data.Length)
            {
                do
                {
                    // Example: with rate 0.5 and input 1 at this index every block, the output is
                    // 1, 1.5, 1.75.
                    reverbData[i] = reverbData[i] * ReflectionRate + data[i];
                    data[i] = reverbData[i];
                    i = i + 1;
                } while (i < data.Length);
            }
        }
    }
}
