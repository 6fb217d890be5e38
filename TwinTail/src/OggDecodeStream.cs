/*
 * Decodes an Ogg Vorbis stream through native vorbisfile calls and exposes the result as a
 * read-only, seekable Stream of 16-bit PCM. Each constructor runs init on the source stream and,
 * if init throws, calls base.Dispose(true) before the exception propagates. internalRead fills a
 * raw buffer by calling ov_read until the request is met or the decoder reports end of data. The
 * disposed flag is shared by CheckAlive, the Can* properties and CloseOnce, and once it is set the
 * format properties throw ObjectDisposedException.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Runtime.ExceptionServices;
namespace TwinTail
{
    unsafe partial class OggDecodeStream : Stream
    {
        private Stream baseStream;
        /// <summary>
        /// These hold the native decoder handle and its format info, which internalRead and the
        /// format properties dereference directly.
        /// </summary>
        private OggVorbis_File* pvf;
        private vorbis_info* v_info;
        private long pcmStreamLength;

        private bool disposed;
        private bool autoRepeat;
        /// <summary>
        /// Sample index at which playback restarts when autoRepeat is set, and only the looping
        /// constructor assigns it.
        /// </summary>
        private int loopPointSample;

        private void CheckAlive()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("閉じたストリームにアクセスすることはできません。");
            }
        }

        public OggDecodeStream(Stream oggVorbisStream, int loopPointSampleIndex)
        {
            this.autoRepeat = true;
            this.loopPointSample = loopPointSampleIndex;

            bool succeeded = false;
            try
            {
                this.init(oggVorbisStream);
                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                {
                    base.Dispose(true);
                }
            }
        }
        public OggDecodeStream(Stream oggVorbisStream)
        {
            this.autoRepeat = false;

            bool succeeded = false;
            try
            {
                this.init(oggVorbisStream);
                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                {
                    base.Dispose(true);
                }
            }
        }

        private void CloseOnce()
        {
            if (!this.disposed)
            {
                // The flag is set before Close, so when Close calls back into Dispose(true), the
                // nested CloseOnce returns at once instead of recursing.
                this.disposed = true;
                this.Close();
            }
        }

        public override bool CanRead
        {
            get { return !this.disposed; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return !this.disposed; }
        }

        public override long Length
        {
            get {
                this.CheckAlive();
                return this.pcmStreamLength; }
        }

        public override long Position
        {
            get
            {
                return this.GetPosition();
            }
            set
            {
                this.Seek(value, SeekOrigin.Begin);
            }
        }

        public int internalRead(byte* buffer, int offset, int count)
        {
            int readBytes = 0;

            if (0 < count)
            {
                int readResult;
                // Offsets the pointer for ov_read; offset is in bytes, so 100 gives buffer+100.
                byte* destPtr = buffer + offset;
                do
                {
                    // The trailing arguments ask for little-endian output (0), 2-byte words and
                    // signed samples (1), matching BitsPerSample. Each call may write at most the
                    // space left after the bytes already read. Example: for count 4096, returns of
                    // 3000 and then 1096 end the loop at 4096, while a return of 0 ends it early
                    // with the partial total.
                    readResult = NativeMethods.ov_read(this.pvf, destPtr + readBytes, count - readBytes, 0, 2, 1, 0);
                    // A negative result is a decoder error, and its code goes into the IOException
                    // message.
                    if (readResult < 0)
                    {
                        // エラー
                        throw new IOException("ov_read 失敗[" + readResult + "]");
                    }
                    else
                    {
                        readBytes += readResult;
                        if (readResult == 0)
                        {
                            // EOF
                            break;
                        }
                    }
                }
                while (readBytes < count);
            }

            return readBytes;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long length)
        {
            throw new NotSupportedException();
        }

        public int SamplesPerSecond
        {
            get {
                this.CheckAlive();
                // The native rate value is narrowed to int here.
                return (int)(*this.v_info).rate; }
        }

        public int Channels
        {
            get {
                this.CheckAlive();
                return (*this.v_info).channels; }
        }

        public int BitsPerSample
        {
            get {
                this.CheckAlive();
                return 16; }
        }
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Even if closing throws, the finally still lets the base Stream finish its
                    // own disposal.
                    CloseOnce();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
