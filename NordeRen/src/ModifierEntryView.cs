/*
 * Fills one row with an icon and a text, either for a stat modifier or for a gear effect,
 * depending on which Init overload is called.
 */
using TypeDefs.Character;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ModifierEntryView : MonoBehaviour
    {
        public Image iconImage;
        public Text textLabel;

        public void Init(Modifier modifier)
        {
            var type = modifier.type;
            this.iconImage.sprite = VAssets.Instance.GetIconForStat(type.ToString());
            var texts = VLocale.Instance.GetGearMFText(modifier);
            // Takes the first two parts that GetGearMFText returns and joins them with a space.
            this.textLabel.text = texts[0] + " " + texts[1];
            // A percent sign is appended for every modifier type except ADD_BUFF_ID and
            // CRIT_MULTIPLIER.
            if (type != Modifier.ModifierType.ADD_BUFF_ID && type != Modifier.ModifierType.CRIT_MULTIPLIER)
            {
                this.textLabel.text += " %";
            }
        }

        public void Init(string effectID, TypeDefs.Craft.Gear gear)
        {
            this.textLabel.text = VLocale.Instance.Text("SID_GEAR_E_" + effectID + "_DESC");
            // The icon lookup falls back from the effect ID to the gear's effectIcon. If both give
            // null, the previous sprite stays.
            var sprite = VConfigs.Instance.GetIconForGearEffect(effectID);
            if (sprite == null)
            {
                sprite = VAssets.Instance.GetIconForEffect(gear.effectIcon);
            }
            if (sprite != null)
            {
                this.iconImage.sprite = sprite;
            }
        }
    }
}
