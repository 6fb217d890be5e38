/*
 * Binds the libvorbisfile calls used for Ogg decoding. It supplies ov_callbacks that let
 * libvorbisfile read from a managed Stream: the datasource pointer is a GCHandle to that Stream,
 * and Read, Seek and Tell resolve it on every call. The callback delegates are static, so their
 * pointers stay valid for as long as any decoder is open. DeleteVoiceCallBack, the counterpart to
 * VoiceCallBack.Create, also lives here.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TwinTail
{
    /// <summary>
    /// libvorbisfile の OggVorbis_File。中身は libvorbisfile だけが触るので、大きさだけを確保する
    /// (x86_64/arm64 で約 1 KB、余裕を見て 4 KB)。
    /// </summary>
    internal struct OggVorbis_File
    {
        internal const int AllocSize = 4096;
    }

    /// <summary>
    /// libvorbisfile の vorbis_info の先頭部分。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct vorbis_info
    {
        public int version;
        public int channels;
        /// <summary>C の long (LP64 で 64 ビット)。</summary>
        public long rate;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ov_callbacks
    {
        public IntPtr read_func;
        public IntPtr seek_func;
        public IntPtr close_func;
        public IntPtr tell_func;
    }

    /// <summary>
    /// libvorbisfile の呼び出しと、ネイティブのコールバックオブジェクトの解放。
    /// </summary>
    internal static unsafe class NativeMethods
    {
        const string VorbisFile = "libvorbisfile.so.3";

        /// <summary>
        /// callbacks is passed by value as four pointers. The decoder passes IntPtr.Zero and 0 for
        /// initial and ibytes, so no pre-read bytes are handed over.
        /// </summary>
        [DllImport(VorbisFile)]
        internal static extern int ov_open_callbacks(IntPtr datasource, OggVorbis_File* vf, IntPtr initial, nint ibytes, ov_callbacks callbacks);
        [DllImport(VorbisFile)]
        internal static extern vorbis_info* ov_info(OggVorbis_File* vf, int link);
        /// <summary>
        /// With -1 this gives the sample frames of the whole stream, which the decoder multiplies
        /// by BlockAlign to get bytes.
        /// </summary>
        [DllImport(VorbisFile)]
        internal static extern long ov_pcm_total(OggVorbis_File* vf, int i);
        /// <summary>戻り値は C の long だが、バイト数は int に収まる。</summary>
        [DllImport(VorbisFile)]
        internal static extern int ov_read(OggVorbis_File* vf, byte* buffer, int length, int bigendianp, int word, int sgned, nint bitstream);
        [DllImport(VorbisFile)]
        internal static extern int ov_pcm_seek(OggVorbis_File* vf, long pos);
        [DllImport(VorbisFile)]
        internal static extern long ov_pcm_tell(OggVorbis_File* vf);
        [DllImport(VorbisFile)]
        internal static extern int ov_clear(OggVorbis_File* vf);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate nuint ReadFunc(IntPtr ptr, nuint size, nuint nmemb, IntPtr datasource);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int SeekFunc(IntPtr datasource, long offset, int whence);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate nint TellFunc(IntPtr datasource);

        // デリゲートはネイティブ側から呼ばれ続けるので、静的に保持して回収されないようにする
        static readonly ReadFunc readFunc = Read;
        static readonly SeekFunc seekFunc = Seek;
        static readonly TellFunc tellFunc = Tell;

        /// <summary>
        /// datasource (Stream の GCHandle) から読む ov_callbacks。close_func は無く、Stream は呼び出し側が閉じる。
        /// </summary>
        internal static ov_callbacks StreamCallbacks
        {
            get
            {
                ov_callbacks callbacks;
                callbacks.read_func = Marshal.GetFunctionPointerForDelegate(readFunc);
                callbacks.seek_func = Marshal.GetFunctionPointerForDelegate(seekFunc);
                callbacks.close_func = IntPtr.Zero;
                callbacks.tell_func = Marshal.GetFunctionPointerForDelegate(tellFunc);
                return callbacks;
            }
        }

        /// <summary>
        /// Turns the size × nmemb request into one Stream.Read and returns the number of whole
        /// elements read. For example, size 1 and nmemb 4096 reads up to 4096 bytes and returns
        /// that byte count. With size 4 and 10 bytes read it returns 2, though all 10 bytes were
        /// copied to ptr. A return of 0 (end of stream, or size 0) ends decoding input.
        /// </summary>
        static nuint Read(IntPtr ptr, nuint size, nuint nmemb, IntPtr datasource)
        {
            Stream stream = (Stream)GCHandle.FromIntPtr(datasource).Target;
            int count = (int)(size * nmemb);
            byte[] buffer = new byte[count];
            int read = stream.Read(buffer, 0, count);
            Marshal.Copy(buffer, 0, ptr, read);
            return size == 0 ? 0 : (nuint)read / size;
        }

        /// <summary>
        /// Stream.Seek applies the offset and origin, and the callback always returns 0.
        /// </summary>
        static int Seek(IntPtr datasource, long offset, int whence)
        {
            Stream stream = (Stream)GCHandle.FromIntPtr(datasource).Target;
            // whence は SEEK_SET, SEEK_CUR, SEEK_END で SeekOrigin と同じ値
            stream.Seek(offset, (SeekOrigin)whence);
            return 0;
        }

        /// <summary>
        /// Reports the source Stream's byte Position, which is a position in the encoded file, not
        /// in the decoded PCM.
        /// </summary>
        static nint Tell(IntPtr datasource)
        {
            return (nint)((Stream)GCHandle.FromIntPtr(datasource).Target).Position;
        }

        /// <summary>
        /// VoiceCallBack を解放する (ボイスへの GCHandle も解放する)。
        /// </summary>
        internal static void DeleteVoiceCallBack(VoiceCallBack* del)
        {
            GCHandle.FromIntPtr(del->voice).Free();
            Marshal.FreeHGlobal((IntPtr)del);
        }
    }
}
