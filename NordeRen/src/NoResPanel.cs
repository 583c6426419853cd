/*
 * Shows a panel for one missing resource. Init takes the needed resource and a gem cost, places a
 * resource container view, and wires the single button according to the resource type. For gold
 * the button opens the shop. For any other type the gem price is shown; if the user can afford it
 * the button repeats the last purchase, otherwise it opens the shop. Both handlers close the panel
 * through the stored id, and the shop path also closes the panels below it.
 */
using UnityEngine;
using UnityEngine.UI;
using TypeDefs.Resources;
using System.Collections.Generic;

namespace NordeRen
{
    public class NoResPanel : MonoBehaviour
    {
        //first body
        public GameObject body1;
        public Text body1TextLabel;
        public Button body1Button;
        public Transform buyForGemsPanel;
        public Transform body1ResContainer;
        public GameObject body1BtnGoShopLabel;
        public Text gemsCostLabel;

        private Resource _res;

        /// <summary>
        /// -1 means no panel id was supplied, and the click handlers then close nothing.
        /// </summary>
        private int _panelId = -1;

        public void Init(List<Resource> resNeedHaveList, Resource resCost, int panelId)
        {
            _panelId = panelId;

            // Only a single resource is supported: a longer list logs an error and leaves the
            // panel unfilled. The first element is read directly, so the list must not be empty.
            if (resNeedHaveList.Count > 1)
            {
                GameLogger.Log("Too many resources!", GameLogger.LogLevel.ERROR);
                return;
            }

            InitNotEnoughRessPanel(resNeedHaveList[0], resCost);
        }

        private void InitNotEnoughRessPanel(Resource resNeedHave, Resource resCost)
        {
            body1TextLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_NORES_GO_D");

            //create container
            GameObject resourceContainerPrefab = AMonoSingleton<VAssets>.Instance.GetGeneralUIPrefab("ResourceContainer");
            if (resourceContainerPrefab == null)
            {
                GameLogger.Log("Cant load a resourceContainer prefab!", GameLogger.LogLevel.ERROR);
                return;
            }

            GameObject resourceContainerObj = Instantiate(resourceContainerPrefab, body1ResContainer, false);
            ResourceContainer resCont = resourceContainerObj.GetComponent<ResourceContainer>();
            resCont.Init(resNeedHave, false, true, false);

            //so need a res weere look on panels type, if its a gold its a shop, if a gem thatn looking on another
            if (resNeedHave.type == ResType.GOLD)
            {
                body1BtnGoShopLabel.SetActive(true);
                body1Button.onClick.AddListener(OnGoToShopClick);
            }
            else
            {
                buyForGemsPanel.gameObject.SetActive(true);
                gemsCostLabel.text = resCost.count.ToString();

                // Affordability picks the handler. With enough gems the price turns white and the
                // click buys, and the early return keeps the shop listener off the button.
                if (AMonoSingleton<NordeRen>.Instance.User.HasRes(resCost))
                {
                    gemsCostLabel.color = Color.white;
                    //on btn click
                    body1Button.onClick.AddListener(OnBuyForGemsClick);
                    return;
                }
                
                body1Button.onClick.AddListener(OnGoToShopClick);
            }
        }

        void OnBuyForGemsClick()
        {
            AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.PAY_GOLD);
            AMonoSingleton<VServer>.Instance.OPS.RepeatLastBuy();
            if(_panelId != -1)
                AMonoSingleton<VUI>.Instance.ClosePanel(_panelId);

        }

        void OnGoToShopClick()
        {
            AMonoSingleton<VUI>.Instance.ShowShopPanel();
            
            if (_panelId != -1)
            {
                AMonoSingleton<VUI>.Instance.CloseAllPanelsBelow(_panelId);
                AMonoSingleton<VUI>.Instance.ClosePanel(_panelId);
            }
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("NoResPanel");
        }
    }

}
