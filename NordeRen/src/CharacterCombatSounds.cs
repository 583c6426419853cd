using System;
using UnityEngine;

namespace NordeRen
{
    /// <summary>
    /// A character's combat sound pack, one prefab per character (see VSound.InitCombatSoundsForCharacter).
    /// </summary>
    public class CharacterCombatSounds : MonoBehaviour
    {
        /// <summary>
        /// Kinds of combat sound. The sources name none, so the list is empty until the packs
        /// define them.
        /// </summary>
        public enum SFXEnum
        {
        }

        [Serializable]
        public class SFXClips
        {
            public SFXEnum type;
            public AudioClip[] clips;
        }

        public SFXClips[] sounds;

        /// <summary>
        /// A random clip of the given kind, or null when the pack has none.
        /// </summary>
        public AudioClip GetRNDClip(SFXEnum sfx)
        {
            foreach (SFXClips entry in sounds)
            {
                if (entry.type == sfx && entry.clips != null && entry.clips.Length > 0)
                {
                    return entry.clips[UnityEngine.Random.Range(0, entry.clips.Length)];
                }
            }
            return null;
        }
    }
}
