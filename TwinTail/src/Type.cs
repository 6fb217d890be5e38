/*
 * Declares the enums the library shares for buffer flags, looping mode, wave format codes and
 * processor selection, and each member has a fixed numeric value.
 */
namespace TwinTail
{
    public enum BufferFlags
    {
        EndOfStream = 0x0040,
        None = 0,
    }

    public enum LoopType
    {
        Loop = 1,
        Normal = 0,
    }
    /// <summary>
    /// format
    /// </summary>
    public enum WaveFormatTag
    {
        /// <summary>
        /// These are the standard WAVE format tags, so Pcm is 1 and IeeeFloat is 3.
        /// </summary>
        Pcm = 0x0001,
        AdPcm = 0x0002,
        IeeeFloat = 0x0003,
        DolbyAC3Spdif = 0x0092,
        WMAudio2 = 0x0161,
        WMAudio3 = 0x0162,
        WmaSpdif = 0x0164,
        Extensible = 0xFFFE,
        MpegLayer3 = 0x0055,
    }

    public enum AudioProcessor
    {
        /// <summary>
        /// Both names share -1, which has every bit set as a 32-bit value, so it covers all of
        /// Processor1 through Processor32.
        /// </summary>
        AnyProcessor = -1,
        DefaultProcessor = -1,
        /// <summary>
        /// Each ProcessorN is the single bit 1 &lt;&lt; (N-1), for example Processor5 is 0x10, so
        /// several can be combined with bitwise OR.
        /// </summary>
        Processor1 = 0x00000001,
        Processor2 = 0x00000002,
        Processor3 = 0x00000004,
        Processor4 = 0x00000008,
        Processor5 = 0x00000010,
        Processor6 = 0x00000020,
        Processor7 = 0x00000040,
        Processor8 = 0x00000080,
        Processor9 = 0x00000100,
        Processor10 = 0x00000200,
        Processor11 = 0x00000400,
        Processor12 = 0x00000800,
        Processor13 = 0x00001000,
        Processor14 = 0x00002000,
        Processor15 = 0x00004000,
        Processor16 = 0x00008000,
        Processor17 = 0x00010000,
        Processor18 = 0x00020000,
        Processor19 = 0x00040000,
        Processor20 = 0x00080000,
        Processor21 = 0x00100000,
        Processor22 = 0x00200000,
        Processor23 = 0x00400000,
        Processor24 = 0x00800000,
        Processor25 = 0x01000000,
        Processor26 = 0x02000000,
        Processor27 = 0x04000000,
        Processor28 = 0x08000000,
        Processor29 = 0x10000000,
        Processor30 = 0x20000000,
        Processor31 = 0x40000000,
        /// <summary>
        /// 0x80000000 exceeds int.MaxValue, so unchecked reinterprets it as int.MinValue.
        /// </summary>
        Processor32 = unchecked((int)0x80000000),
    }
}
