/*
 * Holds a voice's current buffer context, queued-buffer count and played-sample count.
 */
using System;

namespace TwinTail
{
    public struct VoiceState
    {
        public IntPtr CurrentBufferContext;
        public UInt32 BuffersQueued;
        public UInt64 SamplesPlayed;
    }
}
