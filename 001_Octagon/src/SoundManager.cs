/*
 * Static XACT sound wrapper. The engine, wave bank and sound bank load from fixed content paths on
 * first use of the class, and Init must run before any play call to fill the id-to-cue-name table.
 * Play and Stop track one Cue per name in a hashtable, so replaying an id restarts it, while
 * SimplePlay fires untracked cues. Update must be called regularly to pump the engine.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Octagon
{
	public class SoundManager
	{
        static AudioEngine audioEngine = new AudioEngine(@"Content/Audio/OctSound.xgs");
        static WaveBank waveBank = new WaveBank(audioEngine, @"Content/Audio/SE.xwb");
        static SoundBank soundBank = new SoundBank(audioEngine, @"Content/Audio/SE.xsb");
        /// <summary>
        /// Maps a cue name to the Cue started by Play, with at most one per name.
        /// </summary>
        static Hashtable cue = new Hashtable();
        /// <summary>
        /// Indexed by (int)OctSE, so its order must match the enum.
        /// </summary>
        static string[] soudtable;
        static string[] vartable;

        public static void Init()
        {
            vartable = new string[]{"ComboBonus"};
            soudtable = new string[]{"bgm_00","bgm_01","bgm_02","bgm_13","bgm_04","bgm_05","bgm_06","bgm_07","bgm_08","bgm_09",
                                     "bgm_10","bgm_11","bgm_12","Refrect","crash_01","crash_02","crash_03","crash_04","crash_05","Damage",
                                     "Generate","bom05","buble01","gun10","hit14","loop000","loop001","noise08","power04","push03",
                                     "push10","push13","push40","push41","puu13","puu14","puu15","puu29","puu81","pyoro08",
                                     "pyoro17","warp00","Game_Clear","Game_Over","start_push","voice_gamestart","glass_clash","splash02"};
        }


        public static void SetValue(OctSEVar id, float value)
        {

        }

        /// <summary>
        /// Untracked, so Stop and AllStop cannot reach this cue; the id is not range-checked.
        /// </summary>
        public static void SimplePlay(OctSE id)
        {
            soundBank.PlayCue(soudtable[(int)id]);
            return;
        }

        /// <summary>
        /// Ids past the table are ignored. A tracked cue with the same name is stopped immediately
        /// and replaced by a fresh one, so the sound restarts from the beginning.
        /// </summary>
        public static void Play(OctSE id)
        {
            if ((int)id < soudtable.Length)
            {
                if (cue[soudtable[(int)id]] != null)
                {
                    ((Cue)cue[soudtable[(int)id]]).Stop(AudioStopOptions.Immediate);
                    cue.Remove(soudtable[(int)id]);
                }
            }
            if ((int)id < soudtable.Length)
            {
                cue.Add(soudtable[(int)id], soundBank.GetCue(soudtable[(int)id]));
                ((Cue)cue[soudtable[(int)id]]).Play();
            }
        }

        public static void Stop(OctSE id)
        {
            if ((int)id < soudtable.Length)
            {
                if (cue[soudtable[(int)id]] != null)
                {
                    ((Cue)cue[soudtable[(int)id]]).Stop(AudioStopOptions.Immediate);
                    cue.Remove(soudtable[(int)id]);
                }
            }
        }

        /// <summary>
        /// 再生しているものを全部とめる
        /// </summary>
        public static void AllStop()
        {
            // Stops every tracked cue immediately; the table is cleared only after the loop, not
            // during enumeration.
            foreach (DictionaryEntry BGM in cue)
            {
                ((Cue)cue[BGM.Key]).Stop(AudioStopOptions.Immediate);
            }
            cue.Clear();
        }

        public static void AllStopAuthored()
        {
            // Same as AllStop, but each cue stops as authored instead of immediately.
            foreach (DictionaryEntry BGM in cue)
            {
                ((Cue)cue[BGM.Key]).Stop(AudioStopOptions.AsAuthored);
            }
            cue.Clear();
        }

        public static void Update()
        {
            // Must be called regularly for cues to advance and finish.
            audioEngine.Update();
        }
    }
}
