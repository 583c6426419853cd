/*
 * On start, offers the rate-us panel only to players who have not rated the app and are in league
 * 1, and then only if they have no combat rewards or their rewards' old league is above zero. On
 * Android, the back key closes the topmost panel, then the top general panel, and otherwise asks
 * whether to quit.
 */
using UnityEngine;


namespace NordeRen
{
	public class MainPage : MonoBehaviour
	{
		public GameObject hintAnimation;

		void Start()
		{
			var cfgs = VConfigs.Instance;
			var profile = NordeRen.Instance.User.Profile;

			if(cfgs.RatedApp == 1 || profile.LeagueUID != 1)
			{
				return;
			}

			if(NordeRen.Instance.User.CombatRewards == null || NordeRen.Instance.User.CombatRewards.oldLeague > 0)
			{
				VUI.Instance.ShowRateUsPanel();
			}
		}

		//Android back button
		void Update()
		{
			if(Input.GetKeyDown(KeyCode.Escape) && VUI.Exist && !TutorialManager.Exist && Application.platform == RuntimePlatform.Android)
			{
				//Try hide top panel
				if(VUI.Instance.IsUIOpened())
				{
					VUI.Instance.CloseTopPanel();
				}
				else
				{
					if(VUI.Instance.IsGeneralPanelOpened())
					{
						VUI.Instance.CloseTopGeneralPanel();
					}
					else
					{
						VUI.Instance.ShowYesNoPanel(OnYesBtnClick, null);
					}
				}
			}
		}

		public void OnYesBtnClick()
		{
			NordeRen.Instance.CloseGame();
		}
	}
}
