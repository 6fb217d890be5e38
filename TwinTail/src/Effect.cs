/*
 * Base for audio effects, built around two events. One runs once with the input and output formats
 * and block sizes. The other runs for each block of float samples, with frames × channels values
 * interleaved. The virtual On… methods only forward to subscribers. Effects that override them
 * replace that forwarding with their own processing.
 */
namespace TwinTail
{
    public class LockedForProcessParameters
    {
        public WaveFormat Format;
        public int MaxFrameCount;
    }

    public abstract class Effect
    {
        private bool isDisposed;
        public bool IsDisposed
        {
            get
            {
                return isDisposed;
            }
        }

        public event VoiceEffectEvent DoProcess;
        public event VoiceLockedForProcessEvent LockedForProces;

        protected void raise_DoProcess(float[] data, uint frames, uint channels)
        {
            if (this.DoProcess != null)
                this.DoProcess(data, frames, channels);
        }

        protected void raise_LockedForProces(LockedForProcessParameters[] inputParameters, LockedForProcessParameters[] outputParameters)
        {
            if (this.LockedForProces != null)
                this.LockedForProces(inputParameters, outputParameters);
        }

        /// <summary>
        /// An override that doesn't call this base method stops DoProcess subscribers from being
        /// invoked.
        /// </summary>
        protected internal virtual void OnDoProcess(float[] data, uint frames, uint channels)
        {
            if (this.DoProcess != null)
                this.DoProcess(data, frames, channels);
        }

        /// <summary>
        /// Overrides that size their state here expect this call to come before the first
        /// OnDoProcess.
        /// </summary>
        protected internal virtual void OnLockForProcess(LockedForProcessParameters[] inputParameters, LockedForProcessParameters[] outputParameters)
        {
            if (this.LockedForProces != null)
                this.LockedForProces(inputParameters, outputParameters);
        }
    }
}
