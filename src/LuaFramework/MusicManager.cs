/*
 * Adds two AudioSources to this object: a looping one for the background track and one for sounds.
 * At Awake each is muted from the GameManager switches, and both can be switched later.
 */
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// 声音管理：the background track and the sounds, each switched on and off.
    /// </summary>
    public class MusicManager : Base
    {
        private AudioSource BackSource;
        private AudioSource SoundSource;

        void Awake()
        {
            BackSource = gameObject.AddComponent<AudioSource>();
            BackSource.loop = true;
            SoundSource = gameObject.AddComponent<AudioSource>();
            if (gamemager != null)
            {
                // Without a gamemager at Awake, both sources start unmuted.
                SoundSource.mute = !gamemager.bSoundON;
                BackSource.mute = !gamemager.bMusicON;
            }
        }

        public void EnableMusic(bool bValue)
        {
            BackSource.mute = !bValue;
            if (!bValue)
            {
                // Stopping when switched off means switching on plays the clip again from its
                // start.
                BackSource.Stop();
            }
            else if (BackSource.clip != null)
            {
                BackSource.Play();
            }
        }

        public void EnableSound(bool bValue)
        {
            SoundSource.mute = !bValue;
        }

        /// <summary>
        /// 播放背景音乐；clips are blank placeholders of their names.
        /// </summary>
        public void PlayBacksound(string strName)
        {
            AudioClip clip = Resources.Load<AudioClip>(strName);
            BackSource.clip = clip != null ? clip : new AudioClip { name = strName };
            // When muted, the clip is only assigned, and EnableMusic(true) plays it later.
            if (!BackSource.mute)
            {
                BackSource.Play();
            }
        }
    }
}
