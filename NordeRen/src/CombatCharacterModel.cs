/*
 * Links a combat character's data to its health bar panel and animation component.
 * RequireComponent makes Unity add PlayerAnimation, PlayerTimer, CombatSoundEvents and a
 * BoxCollider. Init must be called before the fields are used. It copies the player name from the
 * panel, so the panel must not be null. If the given animation has no animator yet, it falls back
 * to this object's Animator.
 */
using TypeDefs.Character;
using TypeDefs.Combat;
using TypeDefs.Utils;
using UnityEngine;
namespace NordeRen
{
    [RequireComponent(typeof(PlayerAnimation))]
    [RequireComponent(typeof(PlayerTimer))]
    [RequireComponent(typeof(CombatSoundEvents))]
    [RequireComponent(typeof(BoxCollider))]
    public class CombatCharacterModel : MonoBehaviour
    {
        public CombatCharacter combatCharacter;
        public HealthBarPanel hpPanel;
        public PlayerAnimation playerAnimation;
        public string playersName = string.Empty;
        public bool isDead = false;

        public void Init(CombatCharacter cc, HealthBarPanel panel, PlayerAnimation pAnimation)
        {
            hpPanel = panel;
            combatCharacter = cc;
            playerAnimation = pAnimation;
            playersName = hpPanel.playersName;
            if (this.playerAnimation.animator == null)
                this.playerAnimation.animator = this.GetComponent<Animator>();
        }
    }
}
