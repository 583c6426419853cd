using TypeDefs.Character;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Shows a special move card with its description and offers the upgrade to the next level.
    /// When an upgrade is possible the description marks the next level's values in newColor.
    /// The upgrade button calls User.UpgradeSpecial and closes the panel; the result comes back
    /// as SMUpgradeCompletePanel.
    /// </summary>
    public class SMUpgradePanel : MonoBehaviour
    {
        public CharItemsIcon smView;
        public Text titleLabel;
        public Text descriptionLabel;
        public Button upgradeButton;

        public Material grayScaleMaterial;
        public Color normalColor;
        public int normalSize;
        public Color newColor;
        public int newSize;

        private string _specialMoveID;
        private int _panelID;

        /// <summary>
        /// isGrayScale greys the card, for moves that the current character cannot use.
        /// </summary>
        public void Init(string specialMoveID, int level, bool isGrayScale, int panelID)
        {
            _specialMoveID = specialMoveID;
            _panelID = panelID;

            SMInfo smInfo = AMonoSingleton<VConfigs>.Instance.GetSMInfo(specialMoveID);
            SMBase smBase = new SMBase(smInfo, level);

            smView.InitSM(smBase, null, true, true);
            smView.MakeNotClickable();
            if (isGrayScale)
                smView.SetIconMaterial(grayScaleMaterial);

            titleLabel.text = AMonoSingleton<VConfigs>.Instance.GetSMTitle(specialMoveID);

            // The same rule as the card's upgrade mark, plus a configured next level, which
            // User.UpgradeSpecial needs before it sends anything.
            int cardsCount = AMonoSingleton<NordeRen>.Instance.User.GetSMCurrentCardsCount(specialMoveID);
            bool canUpgrade = cardsCount >= smBase.lvl.nextLevel && smInfo.levels.Find(x => x.lvl == level + 1) != null;

            if (canUpgrade)
                descriptionLabel.text = AMonoSingleton<VConfigs>.Instance.GetSMDescriptionFormatValsDiff(specialMoveID, level, normalColor, normalSize, level + 1, newColor, newSize);
            else
                descriptionLabel.text = AMonoSingleton<VConfigs>.Instance.GetSMDescriptionFormatVals(specialMoveID, level, normalColor, normalSize);

            upgradeButton.interactable = canUpgrade;
            upgradeButton.onClick.AddListener(OnUpgradeClick);

            if (AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
                AMonoSingleton<TutorialManager>.Instance.RaycastToUpgradeButton(upgradeButton.transform);
        }

        private void OnUpgradeClick()
        {
            upgradeButton.interactable = false;
            AMonoSingleton<NordeRen>.Instance.User.UpgradeSpecial(_specialMoveID);
            AMonoSingleton<VUI>.Instance.ClosePanel(_panelID);
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("SMUpgradePanel");
        }
    }
}
