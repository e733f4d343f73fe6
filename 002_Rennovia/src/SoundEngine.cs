/*
 * Static front end for XACT audio that shares one engine, its banks and a single background cue
 * across the game. Initialize loads the engine, a sound bank, an in-memory wave bank and a
 * streaming music bank, and it must run before any other member. Update must be called regularly
 * so the engine advances cues. Background music is selected with SetBGM and started or paused
 * separately, while one-shot effects go straight through PlaySound. Volume is set per category,
 * Music and SoundEffects.
 */
using System;
using Microsoft.Xna.Framework.Audio;

namespace Rennovia
{
    public class SoundEngine
    {
        protected static AudioEngine audioEngine;
        protected static WaveBank waveBank;
        protected static WaveBank musicBank;
        protected static SoundBank soundBank;
        protected static AudioCategory music;
        protected static AudioCategory soundEffects;
        protected static Cue bgm;
        protected static string cueName;

        protected static float volume = 1f;
        protected static bool muted = false;

        public static void Initialize(string projectFile, string waveBankFile, string soundBankFile, string musicBankFile)
        {
            string folder = "ParaContent\\";
            audioEngine = new AudioEngine(folder + projectFile);
            waveBank = new WaveBank(audioEngine, folder + waveBankFile);
            // The offset and packet-size arguments make this a streaming wave bank, read from disk
            // in packets rather than loaded whole.
            musicBank = new WaveBank(audioEngine, folder + musicBankFile, 0, 32);
            soundBank = new SoundBank(audioEngine, folder + soundBankFile);

            music = audioEngine.GetCategory("Music");
            soundEffects = audioEngine.GetCategory("SoundEffects");

            audioEngine.Update();
            // Blocks until both wave banks are prepared, pumping the engine on each loop, because
            // cues cannot play from an unprepared bank.
            while (!waveBank.IsPrepared || !musicBank.IsPrepared)
                audioEngine.Update();
        }

        public static void SetBGM(string name)
        {
            
            if (bgm != null)
            {
                // Requesting the cue that is already loaded, in any letter case, keeps it as it is
                // instead of restarting it.
                if (bgm.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    return;  
                else if (bgm.IsPlaying)
                    bgm.Stop(AudioStopOptions.Immediate);
            }
            // The new cue is only fetched here; PlayBGM starts it.
            bgm = soundBank.GetCue(name);

            cueName = name;
        }

        public static void PlayBGM()
        {
            if (bgm == null)
                return;

            if (bgm.IsStopped)
            {
                // A stopped cue cannot be played again, so a fresh instance is taken by the stored
                // name. If that instance is not yet prepared, nothing plays on this call.
                bgm = GetCue(cueName);
                if (bgm.IsPrepared)
                    bgm.Play();
            }
            else
            {
                if (bgm.IsPaused)
                    bgm.Resume();
                else if (!bgm.IsPlaying)
                {
                    // Spins on engine updates while the cue is still preparing, then plays it.
                    while (!bgm.IsPrepared && bgm.IsPreparing)
                        audioEngine.Update();
                    bgm.Play();
                }
            }
        }

        public static void PauseBGM()
        {
            if (bgm == null)
                return;

            if (!bgm.IsPaused && !bgm.IsStopped)
                bgm.Pause();
        }

        public static void PlaySound(string name)
        {
            audioEngine.Update();
            soundBank.PlayCue(name);
        }

        public static bool IsPlaying(string name)
        {
            return bgm != null && bgm.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase) && bgm.IsPlaying;
        }

        public static Cue GetCue(string name)
        {
            return soundBank.GetCue(name);
        }

        public static void Update()
        {
            audioEngine.Update();
        }

        public static void PlayCue(ref Cue cue)
        {
            if (cue.IsPlaying)
                return;

            // An unprepared cue is replaced through the ref parameter with a new instance of the
            // same name, so the caller's variable ends up pointing at the cue that plays.
            if (!cue.IsPrepared)
                cue = soundBank.GetCue(cue.Name);
            cue.Play();
        }

        public static void ToggleMute()
        {
            // volume holds only 0 or 1, so each call flips both categories between silent and
            // full. The Disable and Enable methods do not touch this field, so after DisableBGM
            // the next ToggleMute still goes to 0.
            if (volume != 0)
                volume = 0;
            else
                volume = 1;

            music.SetVolume(volume);
            soundEffects.SetVolume(volume);
        }

        public static void DisableSoundEffects()
        {
            soundEffects.SetVolume(0);
        }

        public static void EnableSoundEffects()
        {
            soundEffects.SetVolume(1);
        }

        public static void DisableBGM()
        {
            music.SetVolume(0);
        }

        public static void EnableBGM()
        {
            music.SetVolume(1);
        }
    }
}
