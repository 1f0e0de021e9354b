// Stand-in for XNA 3.1: XACT audio. AudioEngine, WaveBank, SoundBank and Cue accept every call and are silent; they need no files.
namespace Microsoft.Xna.Framework.Audio
{
    public class AudioEngine
    {
        public AudioEngine(string settingsFile)
        {
        }

        public void Update()
        {
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        public Cue GetCue(string name)
        {
            return new Cue();
        }

        public void PlayCue(string name)
        {
        }
    }

    public class Cue
    {
        public void Play()
        {
        }

        public void Stop(AudioStopOptions options)
        {
        }
    }

    public enum AudioStopOptions
    {
        AsAuthored,
        Immediate,
    }
}
