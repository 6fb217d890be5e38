/*
 * Declares the FAudio entry points and the structs passed to them. It also defines VoiceCallBack,
 * a callback table in native memory whose function pointers route the engine's buffer-end and
 * processing-pass-start notifications back to a managed Voice. Check turns any nonzero FAudio
 * result into an InvalidOperationException that carries the call name and the code.
 * VoiceCallBack.Create makes one table per voice for FAudio_CreateSourceVoice.
 * NativeMethods.DeleteVoiceCallBack later frees the table together with the GCHandle it holds.
 */
using System;
using System.Runtime.InteropServices;

namespace TwinTail
{
    /// <summary>FAudioSourceVoice (IXAudio2SourceVoice にあたる)。中身は FAudio だけが触る。</summary>
    internal struct IXAudio2SourceVoice
    {
    }

    /// <summary>WAVEFORMATEX (FAudioWaveFormatEx)。</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct tWAVEFORMATEX
    {
        /// <summary>
        /// Pack = 1 keeps the 18-byte layout (two ushorts, two uints, three ushorts) with no
        /// padding between fields.
        /// </summary>
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;
        public ushort cbSize;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct FAudioBuffer
    {
        /// <summary>
        /// Only AudioBytes and pAudioData are set by SubmitSourceVoice. Every other field stays
        /// zero from default, so play and loop ranges are never used. The two IntPtr fields make
        /// the size depend on the pointer width.
        /// </summary>
        public uint Flags;
        public uint AudioBytes;
        public IntPtr pAudioData;
        public uint PlayBegin;
        public uint PlayLength;
        public uint LoopBegin;
        public uint LoopLength;
        public uint LoopCount;
        public IntPtr pContext;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct FAudioVoiceDetails
    {
        public uint CreationFlags;
        public uint ActiveFlags;
        public uint InputChannels;
        public uint InputSampleRate;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct FAudioEffectDescriptor
    {
        public IntPtr pEffect;
        public int InitialState;
        public uint OutputChannels;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct FAudioEffectChain
    {
        public uint EffectCount;
        public FAudioEffectDescriptor* pEffectDescriptors;
    }

    /// <summary>
    /// FAudio (XAudio2 API) の呼び出し。
    /// </summary>
    internal static unsafe class FAudio
    {
        const string Lib = "libFAudio.so.0";
        internal const uint DefaultProcessor = 0xFFFFFFFF;

        [DllImport(Lib)]
        internal static extern uint FAudioCreate(IntPtr* ppFAudio, uint flags, uint processor);
        [DllImport(Lib)]
        internal static extern uint FAudio_Release(IntPtr audio);
        [DllImport(Lib)]
        internal static extern uint FAudio_CreateMasteringVoice(IntPtr audio, IntPtr* ppMasteringVoice, uint inputChannels, uint inputSampleRate, uint flags, uint deviceIndex, FAudioEffectChain* pEffectChain);
        [DllImport(Lib)]
        internal static extern uint FAudio_CreateSourceVoice(IntPtr audio, IXAudio2SourceVoice** ppSourceVoice, tWAVEFORMATEX* pSourceFormat, uint flags, float maxFrequencyRatio, VoiceCallBack* pCallback, IntPtr pSendList, FAudioEffectChain* pEffectChain);
        [DllImport(Lib)]
        internal static extern uint FAudio_CreateSubmixVoice(IntPtr audio, IntPtr* ppSubmixVoice, uint inputChannels, uint inputSampleRate, uint flags, uint processingStage, IntPtr pSendList, FAudioEffectChain* pEffectChain);
        [DllImport(Lib)]
        internal static extern void FAudioVoice_GetVoiceDetails(IntPtr voice, FAudioVoiceDetails* pVoiceDetails);
        [DllImport(Lib)]
        internal static extern uint FAudioVoice_SetEffectChain(IntPtr voice, FAudioEffectChain* pEffectChain);
        [DllImport(Lib)]
        internal static extern uint FAudioVoice_SetVolume(IntPtr voice, float volume, uint operationSet);
        [DllImport(Lib)]
        internal static extern void FAudioVoice_GetVolume(IntPtr voice, float* pVolume);
        [DllImport(Lib)]
        internal static extern void FAudioVoice_DestroyVoice(IntPtr voice);
        [DllImport(Lib)]
        internal static extern uint FAudioSourceVoice_Start(IXAudio2SourceVoice* voice, uint flags, uint operationSet);
        [DllImport(Lib)]
        internal static extern uint FAudioSourceVoice_Stop(IXAudio2SourceVoice* voice, uint flags, uint operationSet);
        [DllImport(Lib)]
        internal static extern uint FAudioSourceVoice_SubmitSourceBuffer(IXAudio2SourceVoice* voice, FAudioBuffer* pBuffer, IntPtr pBufferWMA);
        [DllImport(Lib)]
        internal static extern uint FAudioSourceVoice_FlushSourceBuffers(IXAudio2SourceVoice* voice);

        /// <summary>
        /// Zero means success. For example, a result of 5 from Start throws with the message "Start
        /// 失敗[0x00000005]".
        /// </summary>
        internal static void Check(uint result, string name)
        {
            if (result != 0)
            {
                throw new InvalidOperationException(name + " 失敗[0x" + result.ToString("X8") + "]");
            }
        }
    }

    /// <summary>
    /// ネイティブのボイスコールバック (FAudioVoiceCallback) と、その先のボイスへの GCHandle。
    /// エンジンのミキサースレッドから呼ばれ、Voice の OnBufferEnd / OnVoiceProcessingPassStart に届ける。
    /// NativeMethods.DeleteVoiceCallBack で解放する。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct VoiceCallBack
    {
        /// <summary>
        /// Only OnBufferEnd and OnVoiceProcessingPassStart are filled by Create. The other five
        /// slots stay zero from default.
        /// </summary>
        public IntPtr OnBufferEnd;
        public IntPtr OnBufferStart;
        public IntPtr OnLoopEnd;
        public IntPtr OnStreamEnd;
        public IntPtr OnVoiceError;
        public IntPtr OnVoiceProcessingPassEnd;
        public IntPtr OnVoiceProcessingPassStart;
        /// <summary>
        /// voice sits after the seven callback slots. Each callback receives this struct's address
        /// and uses this field to recover its managed Voice through the GCHandle.
        /// </summary>
        public IntPtr voice;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void ContextFunc(VoiceCallBack* callback, IntPtr context);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void BytesFunc(VoiceCallBack* callback, uint bytesRequired);

        /// <summary>
        /// These delegates live in static fields, so they stay reachable for the whole process and
        /// the function pointers handed to the engine stay valid.
        /// </summary>
        static readonly ContextFunc bufferEnd = BufferEnd;
        static readonly BytesFunc passStart = PassStart;

        internal static VoiceCallBack* Create(Voice voice)
        {
            // The table lives in unmanaged memory so its address stays fixed while the engine
            // holds it. The GCHandle keeps the Voice alive even with no other reference, until
            // DeleteVoiceCallBack frees it.
            VoiceCallBack* callback = (VoiceCallBack*)Marshal.AllocHGlobal(sizeof(VoiceCallBack));
            *callback = default(VoiceCallBack);
            callback->OnBufferEnd = Marshal.GetFunctionPointerForDelegate(bufferEnd);
            callback->OnVoiceProcessingPassStart = Marshal.GetFunctionPointerForDelegate(passStart);
            callback->voice = GCHandle.ToIntPtr(GCHandle.Alloc(voice));
            return callback;
        }

        /// <summary>
        /// Runs on the engine's thread. For a SourceVoice, BufferPlayed unpins the oldest submitted
        /// buffer and returns false for buffers discarded by a flush, so those ends never reach
        /// OnBufferEnd. Voices of any other type always get the notification.
        /// </summary>
        static void BufferEnd(VoiceCallBack* callback, IntPtr context)
        {
            Voice voice = (Voice)GCHandle.FromIntPtr(callback->voice).Target;
            SourceVoice source = voice as SourceVoice;
            if (source == null || source.BufferPlayed())
            {
                voice.OnBufferEnd(context);
            }
        }

        /// <summary>
        /// Forwards the engine's byte count, cast to int, on every processing pass.
        /// </summary>
        static void PassStart(VoiceCallBack* callback, uint bytesRequired)
        {
            ((Voice)GCHandle.FromIntPtr(callback->voice).Target).OnVoiceProcessingPassStart((int)bytesRequired);
        }
    }
}
