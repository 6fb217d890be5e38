/*
 * Decodes an Ogg Vorbis stream through libvorbisfile and exposes the result as a seekable Stream,
 * two bytes per channel per frame, whose positions are byte offsets in the decoded PCM. init pins
 * the source Stream with a GCHandle for the callbacks and opens the decoder into a native
 * OggVorbis_File block. Read, Seek and GetPosition convert between bytes and sample frames with
 * BlockAlign. Close frees the decoder, the block and the handle, then closes the source Stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TwinTail
{
    unsafe partial class OggDecodeStream
    {
        /// <summary>libvorbisfile のコールバックが読む Stream への GCHandle。</summary>
        private GCHandle streamHandle;

        /// <summary>
        /// libvorbisfile で oggVorbisStream を開き、チャンネル数・サンプルレートと長さを得る。
        /// </summary>
        private void init(Stream oggVorbisStream)
        {
            this.baseStream = oggVorbisStream;
            this.streamHandle = GCHandle.Alloc(oggVorbisStream);
            this.pvf = (OggVorbis_File*)Marshal.AllocHGlobal(OggVorbis_File.AllocSize);
            int result = NativeMethods.ov_open_callbacks(GCHandle.ToIntPtr(this.streamHandle), this.pvf, IntPtr.Zero, 0, NativeMethods.StreamCallbacks);
            // On a failed open, the native block and the handle are freed before throwing, and the
            // source Stream is left open.
            if (result < 0)
            {
                Marshal.FreeHGlobal((IntPtr)this.pvf);
                this.pvf = null;
                this.streamHandle.Free();
                throw new IOException("ov_open_callbacks 失敗[" + result + "]");
            }
            this.v_info = NativeMethods.ov_info(this.pvf, -1);
            // The length in bytes is total sample frames times BlockAlign. For example, 44100
            // frames of stereo give 44100 × 4 = 176400 bytes.
            this.pcmStreamLength = NativeMethods.ov_pcm_total(this.pvf, -1) * this.BlockAlign;
        }

        private int BlockAlign
        {
            get { return (*this.v_info).channels * 2; }
        }

        /// <summary>
        /// 自動リピートのときは、データの終わりでループ位置に戻って読み続ける。
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            this.CheckAlive();
            if (offset < 0 || count < 0 || buffer.Length - offset < count)
                throw new ArgumentOutOfRangeException("count");
            fixed (byte* p = buffer)
            {
                int readBytes = this.internalRead(p, offset, count);
                // With autoRepeat, a short read means the data ran out. The position jumps back to
                // loopPointSample frames and reading fills the rest of the buffer. A read of 0
                // right after the jump stops the loop, so an empty loop region cannot spin
                // forever.
                while (this.autoRepeat && readBytes < count)
                {
                    this.Seek((long)this.loopPointSample * this.BlockAlign, SeekOrigin.Begin);
                    int readResult = this.internalRead(p, offset + readBytes, count - readBytes);
                    if (readResult == 0)
                        break;
                    readBytes += readResult;
                }
                return readBytes;
            }
        }

        /// <summary>
        /// デコード後の PCM のバイト位置でシークする (サンプル単位に切り捨て)。
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            this.CheckAlive();
            long position = offset;
            if (origin == SeekOrigin.Current)
                position += this.Position;
            else if (origin == SeekOrigin.End)
                position += this.pcmStreamLength;
            // The target must lie in 0..pcmStreamLength inclusive and is truncated to whole
            // frames. For example, byte 10 in stereo (BlockAlign 4) seeks to frame 2, and the
            // returned Position is 8.
            if (position < 0 || position > this.pcmStreamLength)
                throw new ArgumentOutOfRangeException("offset");
            int result = NativeMethods.ov_pcm_seek(this.pvf, position / this.BlockAlign);
            if (result < 0)
                throw new IOException("ov_pcm_seek 失敗[" + result + "]");
            return this.Position;
        }

        private long GetPosition()
        {
            this.CheckAlive();
            return NativeMethods.ov_pcm_tell(this.pvf) * this.BlockAlign;
        }

        /// <summary>
        /// デコーダを解放し、元のストリームを閉じる。何度呼ばれてもよい。
        /// </summary>
        public override void Close()
        {
            // pvf doubles as the open flag. A second Close skips the native cleanup and only sets
            // disposed again.
            if (this.pvf != null)
            {
                NativeMethods.ov_clear(this.pvf);
                Marshal.FreeHGlobal((IntPtr)this.pvf);
                this.pvf = null;
                this.v_info = null;
                this.streamHandle.Free();
                this.baseStream.Close();
            }
            this.disposed = true;
            base.Close();
        }
    }
}
