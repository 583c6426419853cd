/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TypeDefs.Character;

namespace NordeRen
{
    public class ProfilePage : MonoBehaviour
    {
    }
}
