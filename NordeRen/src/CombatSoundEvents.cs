/*
 * Declares an empty MonoBehaviour, which CombatCharacterModel requires as a component on the same
 * GameObject.
 */
using UnityEngine;


namespace NordeRen
{
    public class CombatSoundEvents : MonoBehaviour
    {
    }
}
