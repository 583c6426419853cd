/*
 * Wires the fight-type menu: the PvP button gets the callback only when one is given, and the
 * story and challenge views get their own callbacks. The back button closes the top general panel.
 * During a tutorial, the tutorial points at the PvP button.
 */
using Tutorial;
using TypeDefs.Challenge;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
	public class ChooseFightTypePanel : MonoBehaviour
	{
		public Button pvpButton;
		public Button backButton;
		public FightTypeStoryView fightTypeStoryView;
		public FightTypeChallengeView fightTypeChallengeView;

		public void Init(UnityAction pvpCallback, UnityAction storiesClick, UnityAction<ChallengeInfo> challengeClick)
		{
			if (pvpCallback != null)
			{
				pvpButton.onClick.AddListener(pvpCallback);
			}

			fightTypeStoryView.Init(storiesClick);
			fightTypeChallengeView.Init(challengeClick);
			
			backButton.onClick.AddListener(VUI.Instance.CloseTopGeneralPanel);

			if (TutorialManager.Exist)
			{
				if (TutorialManager.Instance.TutorialIsInProgress)
				{
					TutorialManager.Instance.ChoosePVP(pvpButton.transform);
				}
			}
		}

		/// <summary>
		/// The prefab is looked up by the class name, so the asset must carry that name.
		/// </summary>
		public static GameObject GetPrefab()
		{
			return VAssets.Instance.GetMainScenePrefab(typeof(ChooseFightTypePanel).Name);
		}
				
	}
}
