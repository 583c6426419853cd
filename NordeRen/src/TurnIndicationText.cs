/*
 * Sets the turn banner's text and colour for a combat phase and plays its show animation.
 */
using DG.Tweening;
using TypeDefs.Combat;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class TurnIndicationText : MonoBehaviour
	{
		public Color[] colors;

		public Text label;

		public Animator animator;

		public void SetTextAndColor(CombatCharacter.Phase phase, bool isTeammate = false)
		{
			// CLOSE is true for every phase except SELECT_OPP; a phase with no case keeps the
			// previous text but still triggers SHOW.
			animator.SetBool("CLOSE", true);

			switch (phase)
			{
				case CombatCharacter.Phase.OFFENSE:
					label.text = VLocale.Instance.Text("SID_YOUR_TURN");
					// colors[0] marks enemy turns, colors[1] own and teammate turns and colors[2]
					// opponent selection, so the array needs at least three entries.
					label.color = colors[1];
					break;

				case CombatCharacter.Phase.DEFENSE:
				case CombatCharacter.Phase.NPCTurn:
				case CombatCharacter.Phase.InitiativeDrivenTargetSelection:
					label.text = isTeammate ? VLocale.Instance.Text("SID_TEAMMATE_TURN") : VLocale.Instance.Text("SID_ENEMY_TURN");
					label.color = isTeammate ? colors[1] : colors[0];
					break;

				case CombatCharacter.Phase.SELECT_OPP:
					animator.SetBool("CLOSE", false);
					label.text = VLocale.Instance.Text("SID_CHOOSE_ENEMY");
					label.color = colors[2];
					break;
			}
			animator.SetTrigger("SHOW");
		}
	}
}
