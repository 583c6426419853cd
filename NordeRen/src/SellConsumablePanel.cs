using TypeDefs.Consumables;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Asks to sell the player's whole stack of one consumable. The sale goes through
    /// User.SellConsumables; the panel closes when the server answers, and the sell callback runs
    /// only on success.
    /// </summary>
    public class SellConsumablePanel : MonoBehaviour
    {
        public Image consumableImage;
        public Text titleLabel;
        public Text amountLabel;
        public Button sellButton;

        private string _consumableID;
        private int _amount;
        private UnityAction _sellCallback;
        private int _panelID;

        public void Init(string consumableID, UnityAction sellCallback, int panelID)
        {
            _consumableID = consumableID;
            _sellCallback = sellCallback;
            _panelID = panelID;

            // VUI opens this panel only when the player has the consumable.
            Consumable userConsum = AMonoSingleton<NordeRen>.Instance.User.GetConsumableWithID(consumableID);
            _amount = userConsum.amount;

            consumableImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForConsumable(consumableID);
            titleLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_CONS_" + consumableID + "_NAME");
            amountLabel.text = "x" + _amount;

            sellButton.onClick.AddListener(OnSellClick);
        }

        private void OnSellClick()
        {
            sellButton.interactable = false;
            AMonoSingleton<NordeRen>.Instance.User.SellConsumables(_consumableID, _amount, OnSellResponse);
        }

        private void OnSellResponse(bool isSuccess)
        {
            if (isSuccess && _sellCallback != null)
                _sellCallback();

            AMonoSingleton<VUI>.Instance.ClosePanel(_panelID);
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("SellConsumablePanel");
        }
    }
}
