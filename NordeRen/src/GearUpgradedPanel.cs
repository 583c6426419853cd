/*
 * Shows the result of a gear upgrade: a description of the gear, plus a bonus sprite and localized
 * text chosen by the bonus type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class GearUpgradedPanel : MonoBehaviour
    {
        public GearDescriptionPanel gearDescriptionPanel;
        public Text bonusDescLabel;
        public Image bonusImage;

        public void Init(TypeDefs.Craft.Gear gear, int bonusType)
        {
            this.gearDescriptionPanel.SetSelectedGearDescription(gear);
            // The int is cast to GearUpdateSlotType, and its enum name keys both the sprite and
            // the SID_UPGRADE_ text. A value with no named member gives its number as the name.
            var gearUpdatedSlotType = (TypeDefs.Craft.Upgrade.CraftUpgradeInfo.GearUpdateSlotType)bonusType;
            this.bonusImage.sprite = VAssets.Instance.GetCraftUpgradeBonusSprite(gearUpdatedSlotType.ToString());
            this.bonusDescLabel.text = VLocale.Instance.Text("SID_UPGRADE_" + gearUpdatedSlotType.ToString());
        }

        /// <summary>
        /// Loads this panel's prefab by name from the main-scene assets.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("GearUpgradedPanel");
        }
    }
}
