/*
 * Keeps one process-wide FAudio engine and its mastering voice behind a lock. GetAudioDevice
 * builds them on the first call and returns that same instance afterwards. ReleaseAudioDevice
 * tears both down and clears the singleton, so a later GetAudioDevice creates a fresh engine.
 * IsAlive lets voices that outlive the device skip their native calls.
 */
using System;

namespace TwinTail
{
    /// <summary>
    /// オーディオエンジンとそのマスタリングボイス。最初の GetAudioDevice で作られ、ReleaseAudioDevice で解放される。
    /// </summary>
    public sealed class AudioDevice
    {
        private static AudioDevice device;
        private static readonly object deviceLock = new object();

        internal IntPtr engine;
        private MasteringVoice masteringVoice;

        public MasteringVoice MasteringVoice
        {
            get
            {
                return this.masteringVoice;
            }
        }

        internal bool IsAlive
        {
            get
            {
                return this.engine != IntPtr.Zero;
            }
        }

        private unsafe AudioDevice()
        {
            IntPtr audio;
            FAudio.Check(FAudio.FAudioCreate(&audio, 0, FAudio.DefaultProcessor), "FAudioCreate");
            this.engine = audio;
            // If the mastering voice cannot be created, the engine is released and cleared before
            // rethrowing, so the static device stays null and no half-built engine remains.
            try
            {
                this.masteringVoice = new MasteringVoice(this);
            }
            catch
            {
                FAudio.FAudio_Release(audio);
                this.engine = IntPtr.Zero;
                throw;
            }
        }

        public static AudioDevice GetAudioDevice()
        {
            lock (deviceLock)
            {
                if (device == null)
                    device = new AudioDevice();
                return device;
            }
        }

        /// <summary>
        /// マスタリングボイスとエンジンを解放する。残っているボイスはこの後の Dispose でネイティブに触れない。
        /// </summary>
        public static void ReleaseAudioDevice()
        {
            lock (deviceLock)
            {
                if (device == null)
                    return;
                // The native mastering voice is destroyed before the engine is released. Zeroing
                // engine makes IsAlive false for every voice still held.
                FAudio.FAudioVoice_DestroyVoice(device.masteringVoice.baseVoice);
                device.masteringVoice.Dispose();
                FAudio.FAudio_Release(device.engine);
                device.engine = IntPtr.Zero;
                device = null;
            }
        }
    }
}
