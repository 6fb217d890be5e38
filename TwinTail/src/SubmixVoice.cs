/*
 * Creates a submix voice on the device's engine with a given input channel count and sample rate,
 * stores the returned handle as the base voice, and records both settings for the read-only
 * properties.
 */
using System;

namespace TwinTail
{
    /// <summary>
    /// Exposes its input channel count and sample rate as read-only properties.
    /// </summary>
    public class SubmixVoice : Voice
    {
        #region Field

        private int inputChannels;
        /// <summary>
        /// As a public field, it can be written directly as well as through the private setter.
        /// </summary>
        public uint inputSampleRate;

        #endregion

        #region Property

        public int InputChannels
        {
            get
            {
                return inputChannels;
            }
            private set
            {
                this.inputChannels = value;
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

        public unsafe SubmixVoice(AudioDevice device, int inputChannels, uint inputSampleRate)
        {
            IntPtr submixVoice;
            // Passes zero flags, processing stage zero, no send list and no effect chain, so the
            // engine routes output to its default destination.
            FAudio.Check(FAudio.FAudio_CreateSubmixVoice(device.engine, &submixVoice, (uint)inputChannels, inputSampleRate, 0, 0, IntPtr.Zero, null), "CreateSubmixVoice");
            // The device and handle are stored only after the creation call returns.
            this.device = device;
            this.baseVoice = submixVoice;
            this.InputChannels = inputChannels;
            this.InputSampleRate = inputSampleRate;
        }

        #region Statistic Field
        /// <summary>
        /// Shared by all instances, because it is static.
        /// </summary>
        public static int QuantumDenominator = 100;
        #endregion
    }
}
