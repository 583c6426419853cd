using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Music and sound volume (VSound, kept in PlayerPrefs). Each slider change applies at once;
    /// OK closes the panel.
    /// </summary>
    public class SettingsPanel : MonoBehaviour
    {
        public Slider musicSlider;
        public Slider soundSlider;
        public Button okButton;

        private int _panelID;

        public void Init(int panelID)
        {
            _panelID = panelID;

            // Values come from PlayerPrefs, so they show even when a sound helper is missing.
            musicSlider.value = AMonoSingleton<VSound>.Instance.MusicVolume;
            soundSlider.value = AMonoSingleton<VSound>.Instance.SoundVolume;

            musicSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
            soundSlider.onValueChanged.AddListener(OnSoundVolumeChanged);
            okButton.onClick.AddListener(OnOKClick);
        }

        private void OnMusicVolumeChanged(float volume)
        {
            AMonoSingleton<VSound>.Instance.SetMusicVolume(volume);
        }

        private void OnSoundVolumeChanged(float volume)
        {
            AMonoSingleton<VSound>.Instance.SetSoundVolume(volume);
        }

        private void OnOKClick()
        {
            AMonoSingleton<VUI>.Instance.ClosePanel(_panelID);
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("SettingsPanel");
        }
    }
}
