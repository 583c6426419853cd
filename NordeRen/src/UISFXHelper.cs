using UnityEngine;

namespace NordeRen
{
    /// <summary>
    /// Plays the menu sounds through sfxSource; sfxArray holds one clip per UISounds value, in
    /// enum order.
    /// </summary>
    public class UISFXHelper : AudioAssets
    {
        public enum UISounds
        {
            CLICK,
            WIN_OPEN,
            WIN_CLOSE,
            PAY_GOLD,
            RESS_ADDED,
            LEVEL_UP,
            NEW_LEAGUE,
            CARD_SHOW,
            CHEST_ANIM,
            CHEST_RECEIVING,
            GEAR_BREAK,
            BATTLE_FOUND,
            SLOW_MO,
            CHANGE_FIGURINE,
            GUARD,
            NIGHTMARE,
            MOVIEFUN,
            TRIPLETS,
            ANIMAYA,
            HEAP,
            STARKONG,
            TOWER_DRONE,
            QUEEN,
            TITAN,
            CHAMANI,
            SOLDIER,
            EDGE
        }

        public void Play(UISounds sound)
        {
            Play(sfxArray[(int)sound]);
        }

        /// <summary>
        /// A new clip cuts off the one playing.
        /// </summary>
        public void Play(AudioClip clip)
        {
            if (clip == null)
                return;

            sfxSource.clip = clip;
            sfxSource.Play();
        }

        public float GetVolume()
        {
            return sfxSource.volume;
        }

        public void SetVolume(float volume)
        {
            sfxSource.volume = volume;
        }

        /// <summary>
        /// The helper prefab comes from the audio bundle, like BGMusicHelper's.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetAudioPrefab("UISFXHelper");
        }
    }
}
