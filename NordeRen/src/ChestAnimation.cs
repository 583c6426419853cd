/*
 * Runs a one-shot chest-opening sequence that drives the surrounding game UI and sound. OnEnable
 * hides the blow effect, closes all panels, hides the character-at-war panel, saves the current
 * music volume and mutes it, and starts the chest sound. Init must supply the chest content before
 * the animation ends. OnBlow shows the effect mid-animation, and OnAnimationComplete opens the
 * opened-chest panel, restores the UI, destroys this object and puts the music volume back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ChestAnimation : MonoBehaviour
    {
        public GameObject blowVFX;

        private TypeDefs.Consumables.ChestContent _content;
        /// <summary>
        /// Saved in OnEnable before muting and written back in OnAnimationComplete. It stays 0 if
        /// the sound singleton did not exist at enable time.
        /// </summary>
        private float _musicVolume;

        private void OnEnable()
        {
            if (blowVFX != null)
            {
                blowVFX.gameObject.SetActive(false);
            }

            if (AMonoSingleton<VUI>.Exist)
            {
                AMonoSingleton<VUI>.Instance.CloseAllPanels();
                AMonoSingleton<VUI>.Instance.CloseAllModalPanels();

                AMonoSingleton<VUI>.Instance.HideCharacterAtWarPanel(true);
            }

            if (AMonoSingleton<VSound>.Exist)
            {
                _musicVolume = AMonoSingleton<VSound>.Instance.GetMusicVolume();
                AMonoSingleton<VSound>.Instance.SetMusicVolume(0);

                AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.CHEST_ANIM);
            }
        }

        /// <summary>
        /// Without this call, OnAnimationComplete skips the reward panel and does not destroy the
        /// object.
        /// </summary>
        public void Init(TypeDefs.Consumables.ChestContent content)
        {
            _content = content;
        }

        // When animation was played - we activate blowing vfx
        public void OnBlow()
        {
            if (blowVFX != null)
            {
                blowVFX.gameObject.SetActive(true);
            }
        }

        // OnAnimation completed - we need to show panel with opened chest.
        public void OnAnimationComplete()
        {
            if (AMonoSingleton<VUI>.Exist && _content != null)
            {
                AMonoSingleton<VUI>.Instance.ShowChestOpenedPanel(_content.type, _content.reward);
                AMonoSingleton<VUI>.Instance.HideCharacterAtWarPanel(false);

                GraphicRaycaster raycast = AMonoSingleton<VUI>.Instance.OverlayCanvas.GetComponent<GraphicRaycaster>();
                if (raycast != null)
                {
                    raycast.enabled = true;
                }

                if (AMonoSingleton<MainSceneVisualCTR>.Exist)
                {
                    AMonoSingleton<MainSceneVisualCTR>.Instance.ShowHideCharModel(true);
                }

                // Unity defers Destroy to the end of the frame, so the music restore below still
                // runs.
                Destroy(this.gameObject);
            }

            // This runs even when the branch above was skipped, so the music volume comes back
            // regardless.
            if (AMonoSingleton<VSound>.Exist)
            {
                AMonoSingleton<VSound>.Instance.SetMusicVolume(_musicVolume);
            }
        }

        //////////
        /// STATIC
        //////////
        public static GameObject GetPrefab(TypeDefs.Consumables.ChestInfo.ChestType type)
        {
            if (AMonoSingleton<VAssets>.Exist)
            {
                // The asset name is "ChestOpen_" followed by the enum value's name.
                return AMonoSingleton<VAssets>.Instance.GetPrefabFromAssetBundle<GameObject>("chests", "ChestOpen_" + type);
            }
            return null;
        }
    }
}
