/*
 * Holds a byte array and its playable length for submission to the engine. Lock and Unlock keep a
 * count, under lock(this), of submissions still in use, so overlapping submissions share one
 * pinned handle and the array is released only when the last one ends. Dispose only blocks further
 * Lock calls.
 */
using System;
using System.Runtime.InteropServices;

namespace TwinTail
{
    /// <summary>
    /// 再生するバイト列。エンジンに渡している間 (提出してからバッファ終了まで) は固定して動かさない。
    /// Dispose はエンジンがまだ読んでいても安全で、固定はエンジンが読み終えたときに外れる。
    /// </summary>
    public class AudioBuffer : IDisposable
    {
        internal byte[] audioData;
        public int AudioBytes;
        private GCHandle pin;
        /// <summary>
        /// Number of Lock calls not yet matched by Unlock.
        /// </summary>
        private int submitted;
        private bool disposed;

        public AudioBuffer()
        {
        }

        public AudioBuffer(AudioData data)
        {
            this.audioData = data.Data;
            // AudioBytes comes from Size rather than the array length.
            this.AudioBytes = data.Size;
        }

        /// <summary>エンジンに渡す前に呼ぶ。固定したバイト列の先頭を返す。</summary>
        internal IntPtr Lock()
        {
            lock (this)
            {
                if (this.disposed)
                    throw new ObjectDisposedException("AudioBuffer");
                // Only the first submission pins. For example, two submissions take the count from
                // 0 to 1 (pin) and 1 to 2 (reuse), and the handle is freed only when Unlock brings
                // it back to 0.
                if (this.submitted++ == 0)
                    this.pin = GCHandle.Alloc(this.audioData, GCHandleType.Pinned);
                return this.pin.AddrOfPinnedObject();
            }
        }

        /// <summary>エンジンが読み終えたときに呼ぶ。</summary>
        internal void Unlock()
        {
            lock (this)
            {
                if (--this.submitted == 0)
                    this.pin.Free();
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                this.disposed = true;
            }
        }
    }
}
