using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NordeRen
{
    /// <summary>
    /// Combat sounds: the announcer's voice comments (sfxArray holds one clip per VoiceSound, in
    /// enum order, played through sfxSource), the battle result jingle, and the characters' own
    /// sounds. All take the sound volume when the helper is made.
    /// </summary>
    public class CombatSFX : AudioAssets
    {
        public enum VoiceSound
        {
            HIT_CRIT,
            DEFENDED,
            MISS,
            MISS_CRIT,
            TIMER,
            WIN,
            LOSE,
            DRAW
        }

        public AudioSource resultSource;
        public AudioClip winClip;
        public AudioClip loseClip;

        /// <summary>
        /// One source per sound identifier, so the same sound of the same character restarts while
        /// different sounds overlap.
        /// </summary>
        private Dictionary<string, AudioSource> _sources = new Dictionary<string, AudioSource>();
        private float _volume;

        private void Awake()
        {
            _volume = AMonoSingleton<VSound>.Instance.SoundVolume;
            sfxSource.volume = _volume;
            resultSource.volume = _volume;
        }

        public void Play(AudioClip clip, string identifier)
        {
            AudioSource source;
            if (!_sources.TryGetValue(identifier, out source))
            {
                source = gameObject.AddComponent<AudioSource>();
                source.volume = _volume;
                _sources.Add(identifier, source);
            }

            source.clip = clip;
            source.Play();
        }

        public void PlayBattleResultSound(bool isWin)
        {
            resultSource.clip = isWin ? winClip : loseClip;
            resultSource.Play();
        }

        public void PlayVoiceSound(VoiceSound voiceSound, float delay)
        {
            StartCoroutine(PlayVoiceCoroutine(sfxArray[(int)voiceSound], delay));
        }

        private IEnumerator PlayVoiceCoroutine(AudioClip clip, float delay)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);

            sfxSource.clip = clip;
            sfxSource.Play();
        }
    }
}
