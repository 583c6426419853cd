/*
 * Shows why a character is locked: the required league's name and small icon, and the required
 * rating. The rating value itself is drawn by the optional ResourceContainer, while ratingLabel
 * holds only its caption.
 */
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen 
{
    public class CharacterUnavailable : MonoBehaviour
    {

        public Text leagueLabel;
        public Text ratingLabel;
        public ResourceContainer resNeed;
        public Image leagueImage;

        public void Init(int leagueReq, int ratingReq)
        {
            leagueLabel.text = VLocale.Instance.Text("SID_LEAGUE") + ": " + VLocale.Instance.Text("SID_LEAGUE_" + leagueReq + "_NAME");
            ratingLabel.text = VLocale.Instance.Text("SID_RATING") + ": " ;
            if(resNeed != null)
            resNeed.Init(new Resource(ResType.RATING, ratingReq), false, true);

            leagueImage.sprite = VAssets.Instance.GetLeagueIconsSmall(leagueReq);
        }
    }
}
