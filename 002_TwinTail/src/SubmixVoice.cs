namespace TwinTail
{
    /// <summary>
    /// Exposes its input channel count and sample rate as read-only properties.
    /// </summary>
    public class SubmixVoice : Voice
    {
        #region Field

        private int inputCannnels;
        public uint inputSampleRate;

        #endregion

        #region Property

        public int InputChannels
        {
            get
            {
                return inputCannnels;
            }
            private set
            {
                this.inputCannnels = value;
            }
        }

        public uint InputSampleRate
        {
            get
            {
                return this.inputSampleRate;
            }
            private set
            {
                this.inputSampleRate = value;
            }
        }

        #endregion

        #region Statistic Field
        /// <summary>
        /// Shared by all instances, because it is static.
        /// </summary>
        public static int QuantumDenominator = 100;
        #endregion
    }
}
