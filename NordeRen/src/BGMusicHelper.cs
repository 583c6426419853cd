/*
 * Plays looping menu or combat background music on the AudioSource required on the same
 * GameObject, and exposes stop, volume and slow-motion pitch control. Awake caches that source, so
 * no other method may run before it. GetPrefab fetches the helper's prefab from the audio bundle
 * through VAssets.
 */
using UnityEngine;

namespace NordeRen
{
  [RequireComponent(typeof(AudioSource))]
  public class BGMusicHelper : MonoBehaviour
  {
    public AudioClip menuBGMusic;
    public AudioClip combatBGMusic;
    private AudioSource _bgSource;

    private void Awake()
    {
      _bgSource = GetComponent<AudioSource>();
    }

    public void Stop()
    {
      _bgSource.Stop();
    }

    #region BGMusic
    public void PlayBattleMusic()
    {
      // Stopping first means an unassigned clip leaves silence rather than the previous track
      // playing on.
      _bgSource.Stop();
      
      if (combatBGMusic != null)
      {
        _bgSource.clip = combatBGMusic;
        _bgSource.loop = true;
        _bgSource.Play();
      }
    }

    public void PlayMainMusic()
    {
      _bgSource.Stop();

      if (menuBGMusic != null)
      {
        _bgSource.clip = menuBGMusic;
        _bgSource.loop = true;
        _bgSource.Play();
      }
    }

    public float GetVolume()
    {
      return _bgSource.volume;
    }

    public void SetVolume(float volume)
    {
      _bgSource.volume = volume;
    }

    public void SlowMoEffect(bool on)
    {
      _bgSource.pitch = (on) ? 0.1f : 1f;
    }

    #endregion BGMusic

    #region STATIC

    public static GameObject GetPrefab()
    {
      GameObject prefab = VAssets.Instance.GetAudioPrefab("BGMusicHelper");
      return prefab;
    }

    #endregion
  }
}
