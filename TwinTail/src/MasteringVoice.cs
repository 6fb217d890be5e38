/*
 * Wraps the engine's mastering voice, which is created on the device's engine when this object is
 * built. Disposal clears the handle and deletes the native callback only once, guarded by
 * isDisposed. On the disposing path the base class's disposal runs after that, in a finally block,
 * even if the cleanup throws.
 */
using System;
using System.Runtime.ExceptionServices;

namespace TwinTail
{
    public class MasteringVoice : Voice
    {
        internal unsafe MasteringVoice(AudioDevice device)
        {
            IntPtr masteringVoice;
            // Zero input channels and sample rate let FAudio pick its defaults. The null means no
            // effect chain.
            FAudio.Check(FAudio.FAudio_CreateMasteringVoice(device.engine, &masteringVoice, 0, 0, 0, 0, null), "CreateMasteringVoice");
            this.device = device;
            this.baseVoice = masteringVoice;
        }

        private void MasteringVoice_Dispose()
        {
            unsafe
            {
                if (!this.isDisposed)
                {
                    this.isDisposed = true;
                    this.baseVoice = 0;
                    VoiceCallBack* del = this.voiceCallBack;
                    if (del != null)
                    {
                        NativeMethods.DeleteVoiceCallBack(del);
                        this.voiceCallBack = null;
                    }
                    // Cleanup is done, so the finalizer no longer needs to run.
                    GC.SuppressFinalize(this);
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                // The finalizer path skips the callback cleanup and leaves it all to the base
                // class.
                base.Dispose(false);
            }
            else
            {
                try
                {
                    this.MasteringVoice_Dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
        }
    }
}
