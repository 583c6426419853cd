/*
 * Fills an achievement badge: the background sprite is chosen by level, the icon by the mission
 * sprite name, and the label shows the level number.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class AchieveView : MonoBehaviour
    {
        public Image backImage;
        public Image achieveImage;
        public Text achieveLevel;

        public void SetLevelAndSprite(string spriteName, int lvl)
        {
            backImage.sprite = AMonoSingleton<VAssets>.Instance.GetAchieveBase(lvl);
            achieveImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForMission(spriteName);
            achieveLevel.text = lvl.ToString();
        }
    }
}
