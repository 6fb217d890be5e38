/*
 * Wraps a native FAudio voice handle, with volume and effect-chain calls passed straight to FAudio
 * on baseVoice. Engine callbacks come in through OnBufferEnd and OnVoiceProcessingPassStart;
 * subclasses can override these, and by default they raise the matching public events. Start, Stop
 * and Times do nothing here, so subclasses supply them. Dispose destroys the native voice only
 * while the owning device reports IsAlive, and always zeroes the handle afterwards.
 */
using System;

namespace TwinTail
{
    /// <summary>
    /// すべてのボイスの基底。エンジンのコールバックは VoiceCallBack から OnBufferEnd /
    /// OnVoiceProcessingPassStart に届く (エンジンのミキサースレッドで)。
    /// </summary>
    public abstract class Voice : IDisposable
    {
        /// <summary>
        /// Set by every Dispose path, including the finalizer, so subclasses can tell the voice is
        /// finished even when the native voice was left alone.
        /// </summary>
        protected internal bool isDisposed;
        internal AudioDevice device;
        /// <summary>ネイティブのボイス (FAudioVoice*)。</summary>
        internal nint baseVoice;
        internal unsafe VoiceCallBack* voiceCallBack;

        public event VoiceEvent BufferEnd;
        public event VoiceStartEvent VoiceProcessingPassStart;

        /// <summary>
        /// Invokes the handlers only when at least one is subscribed, on whichever thread called
        /// OnBufferEnd.
        /// </summary>
        protected void raise_BufferEnd(Voice voice, IntPtr context)
        {
            if (this.BufferEnd != null)
                this.BufferEnd(voice, context);
        }

        protected void raise_VoiceProcessingPassStart(Voice voice, int bytesRequired)
        {
            if (this.VoiceProcessingPassStart != null)
                this.VoiceProcessingPassStart(voice, bytesRequired);
        }

        /// <summary>
        /// An override that does not call this base method keeps BufferEnd from being raised at
        /// all.
        /// </summary>
        protected internal virtual void OnBufferEnd(IntPtr context)
        {
            raise_BufferEnd(this, context);
        }

        protected internal virtual void OnVoiceProcessingPassStart(int bytesRequired)
        {
            raise_VoiceProcessingPassStart(this, bytesRequired);
        }

        public unsafe float Volume
        {
            get
            {
                float volume;
                // The engine writes the level into the local through the pointer; the call's
                // return is not checked.
                FAudio.FAudioVoice_GetVolume(this.baseVoice, &volume);
                return volume;
            }
            set
            {
                // Operation set 0 applies the change at once. The result goes to FAudio.Check
                // under the name "SetVolume".
                FAudio.Check(FAudio.FAudioVoice_SetVolume(this.baseVoice, value, 0), "SetVolume");
            }
        }

        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }

        /// <summary>
        /// 再生時間 (ミリ秒)。
        /// </summary>
        public virtual uint Times
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// エフェクトをこのボイスのエフェクトチェーンとしてエンジンに渡す (前のチェーンは外れる)。
        /// </summary>
        public unsafe void SetEffectChain(params Effect[] effects)
        {
            FAudioVoiceDetails details;
            FAudio.FAudioVoice_GetVoiceDetails(this.baseVoice, &details);
            // One descriptor per effect, on the stack; with no effects the block is empty and is
            // never passed to the engine.
            FAudioEffectDescriptor* descriptors = stackalloc FAudioEffectDescriptor[effects.Length];
            for (int i = 0; i < effects.Length; i++)
            {
                descriptors[i].pEffect = (IntPtr)NativeEffect.Create(effects[i]);
                descriptors[i].InitialState = 1;
                // Each effect's output channel count is set to the voice's input channel count, so
                // the chain keeps the channel count unchanged.
                descriptors[i].OutputChannels = details.InputChannels;
            }
            FAudioEffectChain chain;
            chain.EffectCount = (uint)effects.Length;
            chain.pEffectDescriptors = descriptors;
            // An empty effects array passes null, which clears the voice's chain.
            uint result = FAudio.FAudioVoice_SetEffectChain(this.baseVoice, effects.Length == 0 ? null : &chain);
            // エンジンが AddRef した後、作ったときの参照を返す
            for (int i = 0; i < effects.Length; i++)
            {
                // The creation reference is released for every effect before the result is
                // checked, so a failing SetEffectChain that throws in Check does not keep these
                // references.
                NativeEffect.OnRelease((NativeEffect*)descriptors[i].pEffect);
            }
            FAudio.Check(result, "SetEffectChain");
        }

        /// <summary>
        /// エンジンが生きていればネイティブのボイスを破棄する。
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // From the finalizer (disposing false) the native voice is never touched, because the
            // device may already be gone.
            if (disposing && this.baseVoice != 0)
            {
                if (this.device != null && this.device.IsAlive)
                {
                    FAudio.FAudioVoice_DestroyVoice(this.baseVoice);
                }
                // Zeroed even when the device is dead, so a second Dispose skips the native call.
                this.baseVoice = 0;
            }
            this.isDisposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Voice()
        {
            // Only marks the voice disposed; see Dispose(bool).
            this.Dispose(false);
        }
    }
}
