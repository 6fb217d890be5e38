/*
 * Command-line player. It gets the shared AudioDevice and builds a StreamVoice, set to loop, for
 * an .ogg path, or a SoundVoice for any other path. It can attach one effect named by the second
 * argument, then starts the voice and polls IsPlaying every 20 ms until it turns false. On both
 * the normal exit and the unknown-effect exit, the voice is disposed before the device is
 * released.
 */
using System;
using System.Threading;
using TwinTail;
using TwinTail.Effects;

// Plays a WAV file through SoundVoice or an Ogg file through StreamVoice, optionally through an
// effect, and ends when the sound is done.
// Usage: mono TwinTailExample.exe file.wav|file.ogg [echo|fade|reflection|lowpass]
static class Program
{
    static int Main(string[] args)
    {
        // A missing file argument returns exit code 2 before any device exists, so nothing needs
        // releasing.
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: TwinTailExample.exe file.wav|file.ogg [echo|fade|reflection|lowpass]");
            return 2;
        }
        AudioDevice device = AudioDevice.GetAudioDevice();
        SourceVoice voice;
        // The extension test ignores case, so FILE.OGG also takes the streaming path. Any other
        // name, including one with no extension, goes to SoundVoice.
        if (args[0].EndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
            voice = new StreamVoice(device, args[0]) { LoopType = LoopType.Normal };
        else
            voice = new SoundVoice(device, args[0]);
        if (args.Length > 1)
        {
            Effect effect;
            switch (args[1])
            {
                case "echo": effect = new EchoEffect(250, 0.6f, 1.0f); break;
                // The fade is handed the voice itself and runs the gain from 1.0 at FadeStart 0
                // down to 0.0 at FadeEnd 1000.
                case "fade": effect = new FadeEffect(voice) { FadeStart = 0, FadeEnd = 1000, FadeStartGain = 1.0f, FadeEndGain = 0.0f }; break;
                case "reflection": effect = new HardReflectionEffect(0.5f); break;
                case "lowpass": effect = IIRFilterEffect.LowPathFilter(0.01f, 0.7071f); break;
                default:
                    Console.Error.WriteLine("unknown effect: " + args[1]);
                    // The voice is disposed while the engine is still alive, so its native voice
                    // is destroyed before the device goes away.
                    voice.Dispose();
                    AudioDevice.ReleaseAudioDevice();
                    return 2;
            }
            voice.SetEffectChain(effect);
        }
        voice.Volume = 1.0f;
        voice.Start();
        Console.WriteLine("playing " + args[0] + " (" + voice.GetType().Name + (args.Length > 1 ? ", " + args[1] : "") + ")");
        while (voice.IsPlaying)
            Thread.Sleep(20);
        // Lets the engine's last pass reach the output.
        Thread.Sleep(200);
        voice.Dispose();
        AudioDevice.ReleaseAudioDevice();
        Console.WriteLine("done");
        return 0;
    }
}
