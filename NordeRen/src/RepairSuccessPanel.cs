/*
 * Shows a repaired gear's description and a colored message saying whether durability was lost.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class RepairSuccessPanel : MonoBehaviour
    {
        public GearDescriptionPanel gearDescriptionPanel;
        public Text explanationLabel;
        public Color redColor;
        public Color greenColor;

        public void Init(TypeDefs.Craft.Gear gear, int durabilityLost)
        {
            this.gearDescriptionPanel.SetSelectedGearDescription(gear);
            // A negative durabilityLost shows message 0 in red; zero or positive shows message 1
            // in green, so -3 is red and 0 is green.
            if (durabilityLost < 0)
            {
                this.explanationLabel.text = VLocale.Instance.Text("SID_REPAIR_SUCCESS_0");
                this.explanationLabel.color = this.redColor;
            }
            else
            {
                this.explanationLabel.text = VLocale.Instance.Text("SID_REPAIR_SUCCESS_1");
                this.explanationLabel.color = this.greenColor;
            }
        }

        /// <summary>
        /// Loads this panel's prefab by name from the main-scene assets.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("RepairSuccessPanel");
        }
    }
}
