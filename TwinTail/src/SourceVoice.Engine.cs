/*
 * Owns a native FAudio source voice and tracks the buffers handed to it. SubmitSourceVoice pins
 * each buffer with Lock and queues it. Each native buffer-end callback calls BufferPlayed, which
 * unpins the oldest queued buffer and uses the flushed counter to decide whether the voice is
 * told. FlushSourceBuffers and ReleaseVoice work on the same queue under the same lock, because
 * buffer ends arrive on the engine's thread.
 */
using System;
using System.Collections.Generic;

namespace TwinTail
{
    public partial class SourceVoice
    {
        /// <summary>
        /// エンジンに渡して、まだバッファ終了の来ていないバッファ (渡した順)。
        /// </summary>
        private readonly Queue<AudioBuffer> submitted = new Queue<AudioBuffer>();
        /// <summary>
        /// 捨てたバッファの数。そのバッファ終了はボイスには届けない (再生し終えたのではないので)。
        /// </summary>
        private int flushed;

        /// <summary>
        /// format のソースボイスをエンジンに作る。出力はマスタリングボイス。
        /// </summary>
        public unsafe SourceVoice(AudioDevice device, WaveFormat format)
        {
            this.device = device;
            this.format = format;
            this.frequencyRatio = 1.0f;
            tWAVEFORMATEX wfx;
            format.ToWAVEFORMATEX(&wfx);
            this.voiceCallBack = VoiceCallBack.Create(this);
            IXAudio2SourceVoice* sourceVoice;
            // The voice is created with a maximum frequency ratio of 2.0, no send list and no
            // effect chain. The callback table carries this voice's GCHandle.
            uint result = FAudio.FAudio_CreateSourceVoice(device.engine, &sourceVoice, &wfx, 0, 2.0f, this.voiceCallBack, IntPtr.Zero, null);
            // On failure, the callback and its handle are freed and finalization is suppressed,
            // since there is no native voice to release; Check then throws.
            if (result != 0)
            {
                NativeMethods.DeleteVoiceCallBack(this.voiceCallBack);
                this.voiceCallBack = null;
                GC.SuppressFinalize(this);
                FAudio.Check(result, "CreateSourceVoice");
            }
            this.voice = sourceVoice;
            this.baseVoice = (nint)sourceVoice;
        }

        /// <summary>
        /// バッファをエンジンの再生待ちに加える。空のバッファは渡さない。
        /// </summary>
        public unsafe void SubmitSourceVoice(AudioBuffer buffer)
        {
            // Zero-byte buffers return before Lock and are never queued, so they produce no buffer
            // end.
            if (buffer.AudioBytes == 0)
                return;
            lock (this.submitted)
            {
                FAudioBuffer native = default(FAudioBuffer);
                native.AudioBytes = (uint)buffer.AudioBytes;
                // Lock pins the buffer and returns its data address. The buffer stays pinned until
                // BufferPlayed or ReleaseVoice unlocks it, and a failed submission unlocks it at
                // once.
                native.pAudioData = buffer.Lock();
                uint result = FAudio.FAudioSourceVoice_SubmitSourceBuffer(this.voice, &native, IntPtr.Zero);
                if (result != 0)
                {
                    buffer.Unlock();
                    FAudio.Check(result, "SubmitSourceBuffer");
                }
                // BufferPlayed takes the same lock, so a buffer end cannot be handled before its
                // buffer is queued, and queue order matches submission order.
                this.submitted.Enqueue(buffer);
            }
        }

        /// <summary>
        /// バッファ終了のたびに呼ばれ、いちばん古いバッファの固定を外す。再生し終えたバッファなら true
        /// (ボイスの OnBufferEnd に届ける)、捨てたバッファなら false。
        /// </summary>
        internal bool BufferPlayed()
        {
            lock (this.submitted)
            {
                if (this.submitted.Count > 0)
                    this.submitted.Dequeue().Unlock();
                // Example: flushing three queued buffers sets flushed to 3. The next three ends
                // each unpin one buffer and return false; the fourth returns true.
                if (this.flushed > 0)
                {
                    this.flushed--;
                    return false;
                }
                return true;
            }
        }

        public override unsafe void Start()
        {
            FAudio.Check(FAudio.FAudioSourceVoice_Start(this.voice, 0, 0), "Start");
            this.IsPlaying = true;
        }

        public override unsafe void Stop()
        {
            FAudio.Check(FAudio.FAudioSourceVoice_Stop(this.voice, 0, 0), "Stop");
            this.IsPlaying = false;
        }

        /// <summary>
        /// 止まっているボイスの再生待ちのバッファをすべて捨てる。
        /// </summary>
        protected unsafe void FlushSourceBuffers()
        {
            lock (this.submitted)
            {
                // The count is taken under the lock before the native flush, so buffer ends for
                // the discarded buffers are counted against it.
                this.flushed = this.submitted.Count;
                FAudio.Check(FAudio.FAudioSourceVoice_FlushSourceBuffers(this.voice), "FlushSourceBuffers");
            }
        }

        /// <summary>
        /// ネイティブのボイスとコールバックを解放し、残っているバッファの固定を外す。
        /// </summary>
        protected unsafe void ReleaseVoice()
        {
            if (this.voice == null)
                return;
            // If the device has already been released, DestroyVoice is skipped. The callback and
            // the buffer pins are still cleaned up.
            if (this.device.IsAlive)
            {
                FAudio.FAudioVoice_DestroyVoice(this.baseVoice);
            }
            this.voice = null;
            this.baseVoice = 0;
            this.isPlaying = false;
            NativeMethods.DeleteVoiceCallBack(this.voiceCallBack);
            this.voiceCallBack = null;
            lock (this.submitted)
            {
                while (this.submitted.Count > 0)
                    this.submitted.Dequeue().Unlock();
            }
        }
    }
}
