/*
 * Holds an array of sound-effect clips and an AudioSource as public fields.
 */
using UnityEngine;

namespace NordeRen
{
  public class AudioAssets : MonoBehaviour
  {
    public AudioClip[] sfxArray;
    public AudioSource sfxSource;
  }
}
