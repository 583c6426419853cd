/*
 * Shows a boost's icon and localized description: the numeric value of the boost ID indexes
 * sprites, and its name builds the text key SID_BOOST_<ID>_D.
 */
using TypeDefs.Boosts;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class SubBoostView : MonoBehaviour
    {
        public Image iconImage;
        public Text textLabel;
        public Sprite[] sprites;

        public void Init(BoostInfo boostInfo)
        {
            // sprites must hold one entry per BoostID value, in value order.
            iconImage.sprite = sprites[(int)boostInfo.ID];
            textLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_BOOST_" + boostInfo.ID + "_D");
        }

        public void Init(BoostID boostID)
        {
            iconImage.sprite = sprites[(int)boostID];
            textLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_BOOST_" + boostID + "_D");
        }
    }
}
