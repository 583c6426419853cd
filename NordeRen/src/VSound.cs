/*
 * Owns child objects for background music, UI sounds and crafting sounds, and during combat also a
 * shared combat effects player plus one sound pack per character. Init instantiates the music, UI
 * and craft helpers from their prefabs and applies the volumes stored in PlayerPrefs. The combat
 * objects are created on demand by InitCombatSFXs and InitCombatSoundsForCharacter. A sceneLoaded
 * handler destroys those combat objects when Main, Loading or Reloading loads, and switches the
 * music to suit the new scene. Most play methods ignore a call when the helper they need is
 * missing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

namespace NordeRen
{
    public class VSound : AMonoSingleton<VSound>
    {
        public bool BGMusicOn   { get; private set; }
        public bool SFXOn       { get; private set; }
        /// <summary>
        /// Persisted under SOUND_VOLUME and read fresh on each access; 1.0 is returned when nothing
        /// has been stored yet.
        /// </summary>
        public float SoundVolume
        {
            get
            {
                return PlayerPrefs.GetFloat("SOUND_VOLUME", 1.0f);
            }
            set
            {
                PlayerPrefs.SetFloat("SOUND_VOLUME", value);
            }
        }
        /// <summary>
        /// Same scheme as SoundVolume, stored under MUSIC_VOLUME.
        /// </summary>
        public float MusicVolume
        {
            get
            {
                return PlayerPrefs.GetFloat("MUSIC_VOLUME", 1.0f);
            }
            set
            {
                PlayerPrefs.SetFloat("MUSIC_VOLUME", value);
            }
        }

        /// <summary>
        /// Keyed by character UID; filled by InitCombatSoundsForCharacter and emptied by
        /// OnSceneLoaded.
        /// </summary>
        Dictionary<string, CharacterCombatSounds> _charCombatSounds = null;
        CombatSFX _combatSFX                                        = null;
        UISFXHelper _uiSounds                                       = null;
        BGMusicHelper _bgMusic                                      = null;
        CraftSoundHelper _craftSFX                                  = null;

        protected override bool DontDOnLoad { get { return true; } }

        protected override void Init()
        {
            base.Init();

            // Each helper is parented under this object so it is destroyed with the manager; a
            // missing prefab leaves its field null, and the matching play calls then do nothing.
            GameObject bgMusic_obj = BGMusicHelper.GetPrefab();
            if (bgMusic_obj != null)
            {
                GameObject bg = Instantiate(bgMusic_obj, transform) as GameObject;//need to attach to Sound manager
                _bgMusic = bg.GetComponent<BGMusicHelper>();
                _bgMusic.SetVolume(MusicVolume);
            }

            GameObject uiSound_obj = UISFXHelper.GetPrefab();
            if (uiSound_obj != null)
            {
                GameObject uiSound_go = Instantiate(uiSound_obj, transform) as GameObject;//need to attach to Sound manager
                _uiSounds = uiSound_go.GetComponent<UISFXHelper>();
                if (_uiSounds != null) _uiSounds.SetVolume(SoundVolume);
            }

            GameObject craftSFX_obj = CraftSoundHelper.GetPrefab();
            if (craftSFX_obj != null)
            {
                GameObject craftSFX_go = Instantiate(craftSFX_obj, transform) as GameObject;//need to attach to Sound manager
                _craftSFX = craftSFX_go.GetComponent<CraftSoundHelper>();
                // Takes the UI helper's current volume rather than the PlayerPrefs value, so the
                // UI helper must be created before this step.
                _craftSFX.SetUp(GetSoundVolume());
            }

            _charCombatSounds = new Dictionary<string, CharacterCombatSounds>();

            // Paired with the unsubscribe in OnDestroy, so the static event stops calling into a
            // destroyed manager.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        // Public methods

        public void InitCombatSoundsForCharacter(string characterUID)
        {
            // A second call for the same UID only logs a warning and keeps the first pack.
            if (_charCombatSounds.ContainsKey(characterUID))
            {
                GameLogger.Log("Already initializaed combat sound pack for character: " + characterUID, GameLogger.LogLevel.WARNING);
                return;
            }

            // The prefab is looked up by the UID plus _CombatSounds; for UID EDGE that is
            // EDGE_CombatSounds.
            GameObject go_prefab = AMonoSingleton<VAssets>.Instance.GetAudioPrefab(characterUID + "_CombatSounds");
            if (go_prefab != null)
            {
                GameObject soundGO = Instantiate(go_prefab, base.gameObject.transform) as GameObject;
                CharacterCombatSounds charSound = soundGO.GetComponent<CharacterCombatSounds>();
                if (charSound != null)
                {
                    _charCombatSounds.Add(characterUID, charSound);
                }
                else
                {
                    GameLogger.Log("Unable to retrieve CharacterCombatSound Component!", GameLogger.LogLevel.ERROR);
                }
            }
            else
            {
                GameLogger.Log("Unable to load Sounds for character " + characterUID, GameLogger.LogLevel.ERROR);
            }
        }

        public void InitCombatSFXs()
        {
            GameObject combatSFX_prefab = AMonoSingleton<VAssets>.Instance.GetAudioPrefab("CombatSFX");
            if (combatSFX_prefab != null)
            {
                GameObject combatSFX_go = Instantiate(combatSFX_prefab, base.gameObject.transform) as GameObject;
                _combatSFX = combatSFX_go.GetComponent<CombatSFX>();
            }
            else
            {
                GameLogger.Log("Unable to load CombatSFX prefab", GameLogger.LogLevel.ERROR);
            }
        }
        
        public void PlayCombatSound(CharacterCombatSounds.SFXEnum sfxEnum, string characterUID)
        {
            // Character sounds go through the shared CombatSFX player, so nothing plays until
            // InitCombatSFXs has run, even if the character's pack exists.
            if (_combatSFX == null) return;

            if (_charCombatSounds.ContainsKey(characterUID))
            {
                AudioClip clip = _charCombatSounds[characterUID].GetRNDClip(sfxEnum);
                if (clip != null)
                {
                    // Joins the UID and the effect's enum name, giving each character-and-effect
                    // pair its own key for CombatSFX.Play.
                    string indentifier = characterUID + sfxEnum.ToString();
                    _combatSFX.Play(clip, indentifier);
                }
            }
        }

        public void PlayBattleResultSound(bool isWin)
        {
            // Both the music and combat helpers must exist; otherwise the music keeps playing and
            // no result sound is played.
            if (_bgMusic == null || _combatSFX == null)
            {
                GameLogger.Log("VSound error!", GameLogger.LogLevel.VERBOSE);
                return;
            }

            _bgMusic.Stop();
            _combatSFX.PlayBattleResultSound(isWin);
        }

        public void PlayVoiceSound(CombatSFX.VoiceSound voiceSound, float delay = 0)
        {
            if (_combatSFX == null) return;
            _combatSFX.PlayVoiceSound(voiceSound, delay);
        }

        public void PlaySelectCharacterSound(string charUID)
        {
            // UIDs not listed here play nothing. NIGHTMARE, MOONLIGHT and ACIDBURN share one
            // sound, and the UID TOWER_DRON selects TOWER_DRONE.
            switch (charUID)
            {
                case "GUARD":
                    PlayUISound(UISFXHelper.UISounds.GUARD);
                    break;
                case "NIGHTMARE":
                case "MOONLIGHT":
                case "ACIDBURN":
                    PlayUISound(UISFXHelper.UISounds.NIGHTMARE);
                    break;
                case "MOVIEFUN":
                    PlayUISound(UISFXHelper.UISounds.MOVIEFUN);
                    break;
                case "TRIPLETS":
                    PlayUISound(UISFXHelper.UISounds.TRIPLETS);
                    break;
                case "ANIMAYA":
                    PlayUISound(UISFXHelper.UISounds.ANIMAYA);
                    break;
                case "HEAP":
                    PlayUISound(UISFXHelper.UISounds.HEAP);
                    break;
                case "STARKONG":
                    PlayUISound(UISFXHelper.UISounds.STARKONG);
                    break;
                case "TOWER_DRON":
                    PlayUISound(UISFXHelper.UISounds.TOWER_DRONE);
                    break;
                case "QUEEN":
                    PlayUISound(UISFXHelper.UISounds.QUEEN);
                    break;
                case "TITAN":
                    PlayUISound(UISFXHelper.UISounds.TITAN);
                    break;
                case "CHAMANI":
                    PlayUISound(UISFXHelper.UISounds.CHAMANI);
                    break;
                case "SOLDIER":
                    PlayUISound(UISFXHelper.UISounds.SOLDIER);
                    break;
                case "EDGE":
                    PlayUISound(UISFXHelper.UISounds.EDGE);
                    break;
            }
        }

        public void Play(AudioClip clip)
        {
            if (_uiSounds != null) _uiSounds.Play(clip);
        }

        public void PlayUISound(UISFXHelper.UISounds sound)
        {
            if (_uiSounds != null) _uiSounds.Play(sound);
        }

        public void PlayCraftSound(CraftSoundHelper.CraftSFXType type, int index, bool forceStop = false)
        {
            if (_craftSFX != null)
            {
                _craftSFX.PlaySFX(type, index, forceStop);
            }
        }

        public void SetMusicVolume(float newVolume)
        {
            // Without a music helper, the new value is not saved to PlayerPrefs either.
            if (_bgMusic == null) return;
            _bgMusic.SetVolume(newVolume);
            MusicVolume = newVolume;
        }

        public float GetMusicVolume()
        {
            // Reads the live helper volume, not the stored preference.
            return _bgMusic.GetVolume();
        }

        public void SetSoundVolume(float newVolume)
        {
            // Applies the value to UI and craft sounds together, then persists it under
            // SOUND_VOLUME.
            _uiSounds.SetVolume(newVolume);
            if (_craftSFX != null) _craftSFX.SetUp(newVolume);
            SoundVolume = newVolume;
        }

        public float GetSoundVolume()
        {
            return _uiSounds.GetVolume();
        }

        public void SlowMoEffect(bool on)
        {
            if (_bgMusic != null) _bgMusic.SlowMoEffect(on);

            if (_uiSounds != null)
            {
                // The slow-motion cue plays only when the effect is switched on; switching it off
                // only updates the music.
                if (on)
                {
                    _uiSounds.Play(UISFXHelper.UISounds.SLOW_MO);
                }
            }
        }

        public void PlayMainSceneBG()
        {
            _bgMusic.PlayMainMusic();
        }

        // Private mehotds

        void OnSceneLoaded(Scene scene, LoadSceneMode lsm)
        {
            // Loading any of these three scenes destroys every per-character pack and the shared
            // combat player, so InitCombatSFXs and InitCombatSoundsForCharacter must run again
            // before combat sounds can play.
            if (scene.name.Equals("Main", StringComparison.Ordinal) ||
                scene.name.Equals("Loading", StringComparison.Ordinal) ||
                scene.name.Equals("Reloading", StringComparison.Ordinal))
            {
                foreach (CharacterCombatSounds soundPack in _charCombatSounds.Values)
                {
                    Destroy(soundPack.gameObject);
                }
                _charCombatSounds.Clear();

                if (_combatSFX != null)
                {
                    Destroy(_combatSFX.gameObject);
                    _combatSFX = null;
                }
            }

            if (_bgMusic != null)
            {
                // Main starts the main track and Combat the battle track; every other scene,
                // including Loading and Reloading, stops the music.
                if (scene.name.Equals("Main", StringComparison.Ordinal))
                {
                    _bgMusic.PlayMainMusic();
                }
                else if (scene.name.Equals("Combat", StringComparison.Ordinal))
                {
                    _bgMusic.PlayBattleMusic();
                }
                else
                {
                    _bgMusic.Stop();
                }
            }
        }
    }
}
