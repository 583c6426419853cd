using UnityEngine;

namespace NordeRen
{
    /// <summary>
    /// Craft machine sounds: a looping spin while the reels turn, a stop sound per reel and a sound
    /// per shown result. spinSource and sfxSource are set in the prefab.
    /// </summary>
    public class CraftSoundHelper : MonoBehaviour
    {
        public enum CraftSFXType
        {
            START,
            FINISH_SPIN,
            SHOW_RESULT
        }

        public AudioSource spinSource;
        public AudioSource sfxSource;

        public AudioClip spinClip;
        /// <summary>
        /// One clip per reel, by reel index; the index wraps when there are fewer clips.
        /// </summary>
        public AudioClip[] finishSpinClips;
        public AudioClip[] showResultClips;

        /// <summary>
        /// START restarts the spin loop (each reel sends it). FINISH_SPIN plays the stop sound of
        /// reel index; forceStop, sent for the last reel, also ends the spin loop. SHOW_RESULT plays
        /// the sound of result index.
        /// </summary>
        public void PlaySFX(CraftSFXType type, int index, bool forceStop)
        {
            switch (type)
            {
                case CraftSFXType.START:
                    spinSource.clip = spinClip;
                    spinSource.loop = true;
                    spinSource.Play();
                    break;
                case CraftSFXType.FINISH_SPIN:
                    if (forceStop)
                        spinSource.Stop();
                    PlayClip(finishSpinClips, index);
                    break;
                case CraftSFXType.SHOW_RESULT:
                    PlayClip(showResultClips, index);
                    break;
            }
        }

        public void SetUp(float volume)
        {
            spinSource.volume = volume;
            sfxSource.volume = volume;
        }

        private void PlayClip(AudioClip[] clips, int index)
        {
            if (clips == null || clips.Length == 0)
                return;

            sfxSource.clip = clips[index % clips.Length];
            sfxSource.Play();
        }

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetAudioPrefab("CraftSoundHelper");
        }
    }
}
