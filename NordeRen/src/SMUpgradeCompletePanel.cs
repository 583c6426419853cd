using TypeDefs.Character;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Popup over the overlay canvas after a special move upgrade: the card at its new level and
    /// the new values. A tap on the overlay plays the close animation, whose end event
    /// (OnPanelClosed) destroys the popup.
    /// </summary>
    public class SMUpgradeCompletePanel : MonoBehaviour
    {
        public CharItemsIcon smView;
        public Text titleLabel;
        public Text descriptionLabel;
        public Color valuesColor;
        public int valuesSize;

        public Button overlayButton;
        public Animator animator;

        public void Init(string specialMoveID)
        {
            // The inventory already holds the new level when the server's answer shows this popup.
            SMBase smBase = AMonoSingleton<VConfigs>.Instance.GetSMBase(specialMoveID);

            smView.InitSM(smBase, null, true, false);
            smView.MakeNotClickable();

            titleLabel.text = AMonoSingleton<VConfigs>.Instance.GetSMTitle(specialMoveID);
            descriptionLabel.text = AMonoSingleton<VConfigs>.Instance.GetSMDescriptionFormatVals(specialMoveID, smBase.lvl.lvl, valuesColor, valuesSize);

            overlayButton.onClick.AddListener(OnOverlayClick);

            if (AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
                AMonoSingleton<TutorialManager>.Instance.RaycastToUpgradeSMPanel(overlayButton.transform);
        }

        private void OnOverlayClick()
        {
            // Disabling the overlay stops the trigger from firing twice.
            animator.SetTrigger("Close");
            overlayButton.interactable = false;

            // In the tutorial the upgraded move is next dragged into the deck.
            if (AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
                AMonoSingleton<TutorialManager>.Instance.SetDragNDropSpecial();
        }

        private void OnPanelClosed()
        {
            Destroy(gameObject);
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetEventPanelPrefab("SMUpgradeCompletePanel");
        }
    }
}
