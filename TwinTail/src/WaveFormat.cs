/*
 * Managed copy of the WAVEFORMATEX structure. It converts to and from native memory by writing or
 * reading fields at fixed byte offsets. The fields after Size (the extension fields) are never
 * transferred, and FromWAVEFORMATEX doesn't read Size either.
 */
using System;

namespace TwinTail
{
    public class WaveFormat : ICloneable
    {
        public WaveFormatTag FormatTag;
        public short Channels;
        public int SamplesPerSecond;
        public int AverageBytesPerSecond;
        public short BlockAlignment;
        public short BitsPerSample;
        public short Size;
        public bool IsExtended;
        public byte[] ExtraDatas;
        public short UnionData;
        public int ChannelMask;
        public Guid SubGuid;


        /// <summary>
        /// Writes the 18-byte base layout into memory the caller owns and returns the same pointer:
        /// tag at 0, channels at 2, rate at 4, bytes per second at 8, alignment at 12, bits at 14,
        /// extra size at 16.
        /// </summary>
        internal unsafe tWAVEFORMATEX* ToWAVEFORMATEX(tWAVEFORMATEX* b)
        {
            *(short*)(b) = (short)FormatTag;
            *(ushort*)((byte*)b + 2) = (ushort)Channels;
            *(int*)((byte*)b + 4) = SamplesPerSecond;
            *(int*)((byte*)b + 8) = AverageBytesPerSecond;
            *(ushort*)((byte*)b + 12) = (ushort)BlockAlignment;
            *(ushort*)((byte*)b + 14) = (ushort)BitsPerSample;
            *(ushort*)((byte*)b + 16) = (ushort)Size;
            return b;
        }

        internal unsafe static WaveFormat FromWAVEFORMATEX(tWAVEFORMATEX* pformat)
        {
            WaveFormat format = new WaveFormat();
            format.AverageBytesPerSecond = *(int*)((byte*)pformat + 8);
            format.BitsPerSample = (short)*(ushort*)((byte*)pformat + 14);
            format.BlockAlignment = (short)*(ushort*)((byte*)pformat + 12);
            format.Channels = (short)*(ushort*)((byte*)pformat + 2);
            format.FormatTag = (WaveFormatTag)(*(ushort*)(pformat));
            format.SamplesPerSecond = *(int*)((byte*)pformat + 4);
            return format;
        }

        /// <summary>
        /// Example: 16 bits × 2 channels × 44100 / 8 = 176400.
        /// </summary>
        public uint GetBytePerSecond()
        {
            return (uint)(BitsPerSample * Channels * SamplesPerSecond / 8);
        }

        public uint GetDataPerSecond()
        {
            // Multiplication binds tighter than the shift, so 2 × 44100 = 88200 is then multiplied
            // by 8, giving 705600.
            return (uint)(Channels * SamplesPerSecond << 3);
        }

        public virtual object Clone()
        {
            // A shallow copy, so the clone shares the ExtraDatas array.
            return MemberwiseClone();
        }
    }
}
