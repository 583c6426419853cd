/*
 * Fills one entry of the rewards list with its place label, a background color chosen by place,
 * and the reward content.
 */
using TypeDefs.General;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ChallengeRewardView : MonoBehaviour
    {
        public RewardsView rewardView;
        public Text titleLabel;
        public Image bcgrImage;
        public Color place1Color;
        public Color place2Color;
        public Color place3Color;
        public Color placeOtherColor;

        public void Init(TypeDefs.Challenge.ChallengeRewardInfo challengeRewardInfo)
        {
            TypeDefs.Utils.IntIntPair range = challengeRewardInfo.range;
         
            string textRange = null;
            // A single place shows as 3, and a range shows as 4-10.
            if (range.first == range.second)
                textRange = range.first.ToString();
            else
                textRange = range.first + "-" + range.second;

            titleLabel.text = VLocale.Instance.Text("SID_PLACE_REWARD") + " " + textRange;

            // Single places 1, 2 and 3 get their own colors and any range gets placeOtherColor; a
            // single place above 3 keeps the image's current color.
            if (range.first == range.second)
            {
                if (range.first == 1)
                {
                    bcgrImage.color = place1Color;
                }
                else if (range.first == 2)
                {
                    bcgrImage.color = place2Color;
                }
                else if (range.first == 3)
                {
                    bcgrImage.color = place3Color;
                }
            }
            else
            {
                bcgrImage.color = placeOtherColor;
            }

            // The reward itself is drawn by RewardsView from the entry's reward field.
            rewardView.Init(challengeRewardInfo.reward);
        }
    }
}
