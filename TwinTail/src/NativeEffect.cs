/*
 * Builds a FAPO by hand in unmanaged memory so a managed Effect can sit in an FAudio effect chain.
 * Create fills the function table with pointers to static delegates and stores a GCHandle to the
 * Effect. The engine then calls GetRegistrationProperties once, and LockForProcess to record the
 * input channel count and forward the formats to Effect.OnLockForProcess. On every pass it calls
 * Process, which copies samples into a float array, runs Effect.OnDoProcess and copies them back.
 * AddRef and Release share refCount, and the last Release frees both the handle and the block.
 */
using System;
using System.Runtime.InteropServices;

namespace TwinTail
{
    /// <summary>
    /// Effect を包むネイティブのエフェクトオブジェクト (FAudio の FAPO)。エフェクトチェーンに渡すと
    /// エンジンが LockForProcess で書式と MaxFrameCount を、Process でボイスの float サンプルを渡す。
    /// 参照カウントが 0 になると解放する。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct NativeEffect
    {
        // FAPO の関数ポインタ表 (FAPO.h の順)
        public IntPtr AddRef;
        public IntPtr Release;
        public IntPtr GetRegistrationProperties;
        public IntPtr IsInputFormatSupported;
        public IntPtr IsOutputFormatSupported;
        public IntPtr Initialize;
        public IntPtr Reset;
        public IntPtr LockForProcess;
        public IntPtr UnlockForProcess;
        public IntPtr Process;
        public IntPtr CalcInputFrames;
        public IntPtr CalcOutputFrames;
        public IntPtr SetParameters;
        public IntPtr GetParameters;
        // ここからは TwinTail 側の状態
        public IntPtr effect;
        public int refCount;
        public uint channels;

        // FAPORegistrationProperties: clsid(16) + 名前 2 つ(512 バイトずつ) + uint 7 つ
        const int RegistrationSize = 16 + 512 + 512 + 4 * 7;
        /// <summary>
        /// FlagsOffset skips the clsid, both names and two more uints to reach the flags word. The
        /// four uints after it are the buffer-count fields set to 1. For example, 16 + 512 + 512 +
        /// 8 = 1048; the last uint is written at 1064 and ends at 1068, which is exactly
        /// RegistrationSize.
        /// </summary>
        const int FlagsOffset = 16 + 512 + 512 + 8;
        // チャンネル数・サンプルレート・ビット数が入出力で同じで、その場で処理できる
        const uint RegistrationFlags = 0x1 | 0x2 | 0x4 | 0x8 | 0x10;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct LockParameters
        {
            public tWAVEFORMATEX* pFormat;
            public uint MaxFrameCount;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ProcessParameters
        {
            public float* pBuffer;
            public int BufferFlags;
            public uint ValidFrameCount;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int RefFunc(NativeEffect* fapo);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate uint PropertiesFunc(NativeEffect* fapo, IntPtr* ppRegistrationProperties);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate uint FormatFunc(NativeEffect* fapo, IntPtr pFormat, IntPtr pRequestedFormat, IntPtr* ppSupportedFormat);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate uint InitializeFunc(NativeEffect* fapo, IntPtr pData, uint dataByteSize);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void VoidFunc(NativeEffect* fapo);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate uint LockFunc(NativeEffect* fapo, uint inputCount, LockParameters* pInput, uint outputCount, LockParameters* pOutput);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void ProcessFunc(NativeEffect* fapo, uint inputCount, ProcessParameters* pInput, uint outputCount, ProcessParameters* pOutput, int isEnabled);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate uint FramesFunc(NativeEffect* fapo, uint frameCount);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void ParametersFunc(NativeEffect* fapo, IntPtr pParameters, uint parameterByteSize);

        // エンジンのスレッドから呼ばれ続けるので、静的に保持する
        static readonly RefFunc addRef = fapo => ++fapo->refCount;
        static readonly RefFunc release = OnRelease;
        static readonly PropertiesFunc getRegistrationProperties = OnGetRegistrationProperties;
        /// <summary>
        /// Both format queries return 0 and leave the out pointers untouched, so any offered format
        /// is accepted. Initialize succeeds without reading its data. The frame calculators return
        /// their input count, matching the in-place, same-format processing declared in
        /// RegistrationFlags.
        /// </summary>
        static readonly FormatFunc formatSupported = (fapo, format, requested, supported) => 0;
        static readonly InitializeFunc initialize = (fapo, data, size) => 0;
        static readonly VoidFunc nothing = fapo => { };
        static readonly LockFunc lockForProcess = OnLockForProcess;
        static readonly ProcessFunc process = OnProcess;
        static readonly FramesFunc frames = (fapo, count) => count;
        static readonly ParametersFunc parameters = (fapo, p, size) => { };

        /// <summary>参照カウント 1 で作る。</summary>
        internal static NativeEffect* Create(Effect effect)
        {
            // The block comes from AllocHGlobal and is freed only by OnRelease, when refCount
            // reaches 0.
            NativeEffect* fapo = (NativeEffect*)Marshal.AllocHGlobal(sizeof(NativeEffect));
            fapo->AddRef = Marshal.GetFunctionPointerForDelegate(addRef);
            fapo->Release = Marshal.GetFunctionPointerForDelegate(release);
            fapo->GetRegistrationProperties = Marshal.GetFunctionPointerForDelegate(getRegistrationProperties);
            fapo->IsInputFormatSupported = Marshal.GetFunctionPointerForDelegate(formatSupported);
            // Paired slots share one pointer: the input and output format checks, Reset and
            // UnlockForProcess (both do nothing), the two frame calculators, and SetParameters and
            // GetParameters (both ignore their arguments).
            fapo->IsOutputFormatSupported = fapo->IsInputFormatSupported;
            fapo->Initialize = Marshal.GetFunctionPointerForDelegate(initialize);
            fapo->Reset = Marshal.GetFunctionPointerForDelegate(nothing);
            fapo->LockForProcess = Marshal.GetFunctionPointerForDelegate(lockForProcess);
            fapo->UnlockForProcess = fapo->Reset;
            fapo->Process = Marshal.GetFunctionPointerForDelegate(process);
            fapo->CalcInputFrames = Marshal.GetFunctionPointerForDelegate(frames);
            fapo->CalcOutputFrames = fapo->CalcInputFrames;
            fapo->SetParameters = Marshal.GetFunctionPointerForDelegate(parameters);
            fapo->GetParameters = fapo->SetParameters;
            fapo->effect = GCHandle.ToIntPtr(GCHandle.Alloc(effect));
            fapo->refCount = 1;
            fapo->channels = 0;
            return fapo;
        }

        /// <summary>
        /// Example: Create gives 1, an AddRef makes 2, and two Releases bring it to 0. The second
        /// Release frees the handle and the block, so fapo must not be touched after a return of 0.
        /// </summary>
        internal static int OnRelease(NativeEffect* fapo)
        {
            int count = --fapo->refCount;
            if (count == 0)
            {
                GCHandle.FromIntPtr(fapo->effect).Free();
                Marshal.FreeHGlobal((IntPtr)fapo);
            }
            return count;
        }

        /// <summary>エンジンが解放する (malloc の) 領域に登録情報を書いて返す。</summary>
        static uint OnGetRegistrationProperties(NativeEffect* fapo, IntPtr* ppRegistrationProperties)
        {
            // Zeroing every byte first leaves the clsid, both names and every uint not written
            // below at 0.
            byte* properties = (byte*)Marshal.AllocHGlobal(RegistrationSize);
            for (int i = 0; i < RegistrationSize; i++)
            {
                properties[i] = 0;
            }
            *(uint*)(properties + FlagsOffset) = RegistrationFlags;
            // 入出力のバッファ数はどちらも 1
            for (int i = 1; i <= 4; i++)
            {
                *(uint*)(properties + FlagsOffset + 4 * i) = 1;
            }
            *ppRegistrationProperties = (IntPtr)properties;
            return 0;
        }

        static uint OnLockForProcess(NativeEffect* fapo, uint inputCount, LockParameters* pInput, uint outputCount, LockParameters* pOutput)
        {
            // Both lists are converted to managed arrays before the Effect sees them. Only the
            // first input's channel count is kept; with no inputs, channels keeps its earlier
            // value.
            LockedForProcessParameters[] input = ToManaged(inputCount, pInput);
            LockedForProcessParameters[] output = ToManaged(outputCount, pOutput);
            if (inputCount > 0)
            {
                fapo->channels = (uint)input[0].Format.Channels;
            }
            ((Effect)GCHandle.FromIntPtr(fapo->effect).Target).OnLockForProcess(input, output);
            return 0;
        }

        static LockedForProcessParameters[] ToManaged(uint count, LockParameters* p)
        {
            // Each entry's format goes through WaveFormat.FromWAVEFORMATEX, and MaxFrameCount is
            // cast from uint to int.
            LockedForProcessParameters[] parameters = new LockedForProcessParameters[count];
            for (int i = 0; i < count; i++)
            {
                parameters[i] = new LockedForProcessParameters();
                parameters[i].Format = WaveFormat.FromWAVEFORMATEX(p[i].pFormat);
                parameters[i].MaxFrameCount = (int)p[i].MaxFrameCount;
            }
            return parameters;
        }

        /// <summary>
        /// 入力の float サンプルを配列に写してエフェクトに渡し、結果を出力 (その場処理なら同じ場所) に書き戻す。
        /// </summary>
        static void OnProcess(NativeEffect* fapo, uint inputCount, ProcessParameters* pInput, uint outputCount, ProcessParameters* pOutput, int isEnabled)
        {
            // The array holds frames × channels interleaved floats, and a new one is allocated on
            // every pass. For example, 480 frames of stereo give 960 values.
            uint frames = pInput->ValidFrameCount;
            uint channels = fapo->channels;
            float[] data = new float[frames * channels];
            Marshal.Copy((IntPtr)pInput->pBuffer, data, 0, data.Length);
            // When the engine passes isEnabled as 0, the samples are still copied through
            // unchanged, so the output buffer is always written.
            if (isEnabled != 0)
            {
                ((Effect)GCHandle.FromIntPtr(fapo->effect).Target).OnDoProcess(data, frames, channels);
            }
            Marshal.Copy(data, 0, (IntPtr)pOutput->pBuffer, data.Length);
            // The flags and valid frame count pass from input to output unchanged. If both
            // pointers address the same in-place buffer, the two copies still work, because the
            // whole input is read into the array before anything is written back.
            pOutput->BufferFlags = pInput->BufferFlags;
            pOutput->ValidFrameCount = frames;
        }
    }
}
