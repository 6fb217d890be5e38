/*
 * Declares the delegate signatures used for voice callbacks: effect processing on float sample
 * data, voice errors and events, locked-for-process parameters and voice start.
 */
using System;
using System.Runtime.ConstrainedExecution;

namespace TwinTail
{
    public delegate void VoiceEffectEvent(float[] data, uint frames, uint channels);
    public delegate void VoiceErrorEvent(Voice voice, IntPtr context, int result);
    public delegate void VoiceEvent(Voice voice, IntPtr context); 
    public delegate void VoiceLockedForProcessEvent(LockedForProcessParameters[] inputParameters, LockedForProcessParameters[] outputParameters);
    public delegate void VoiceStartEvent(Voice voice, int bytesRequired);
}
