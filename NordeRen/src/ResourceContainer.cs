/*
 * Shows a resource, a gear count or a card reward as an icon plus count text, with an optional
 * name label. Init fills these from a Resource, while the min-max variants show a single value or
 * a range taken from explicit numbers or from a resource's count and maxCount. Res keeps the
 * resource last given to Init, and UpdateResCount writes through it.
 */
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ResourceContainer : MonoBehaviour
    {
        public Image iconImage;
        public Text countLabel;
        public Text nameLabel;

        public Sprite consumSprite;
        public Sprite gearSprite;
        public Sprite cardType1Sprite;
        public Sprite cardType2Sprite;
        public Sprite cardType3Sprite;

        public Resource Res { get; set; }

        public void Init(Resource res, bool isToPay = false, bool isCheckPlayerSub = true, bool isSub = false)
        {
            Res = res;
            
            if (res != null)
            {
                iconImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForResource(res.type, isCheckPlayerSub, isSub);
                if (countLabel != null)
                {
                    countLabel.text = res.count.ToString();
                    // With isToPay the count turns white when the user has the resource and red
                    // when not; otherwise its color is left unchanged.
                    if (isToPay)
                    {
                        if (AMonoSingleton<NordeRen>.Instance.User.HasRes(res)) countLabel.color = Color.white;
                        else countLabel.color = Color.red;
                    }
                }
            }
            else
            {
                // A null resource hides the icon and name and shows the literal "NULL" as the
                // count.
                SetNull();
            }
        }

        public void InitMinMaxResource(int min, int max, Resource res, bool isSub = false)
        {
            // The resource's count and maxCount replace min and max inside InitMinMax.
            InitMinMax(null, min, max, res, null, isSub);
        }
        
        public void InitGear(int count)
        {
            iconImage.sprite = gearSprite;
            countLabel.text = count.ToString();
        }

        public void InitMinMaxCard(int min, int max, bool isCommon, bool isClass = false, bool isRare = false)
        {
            Sprite sprite;
            // isCommon takes precedence over isClass; with neither set, the third sprite is used.
            if (isCommon)
            {
                sprite = cardType1Sprite;
            }
            else if (isClass)
            {
                sprite = cardType2Sprite;
            }
            else
            {
                sprite = cardType3Sprite;
            }

            InitMinMax(null, min, max, null, sprite);
        }

        public void SetLabelsColor(Color color)
        {
            if (countLabel != null)
            {
                countLabel.color = color;
            }
            
            if (nameLabel != null)
            {
                nameLabel.color = color;
            }
        }
        
        public void SetCountLabelSize(int size)
        {
            countLabel.fontSize = size;
        }
        
        public void UpdateRes(Resource res)
        {
            if (res != null)
            {
                countLabel.text = res.count.ToString();
            }
        }

        public void UpdateResCount(int newCount)
        {
            if (Res != null)
            {
                // Writes into the stored Resource object itself, so any holder of that instance
                // sees the new count.
                Res.count = newCount;
            }

            countLabel.text = newCount.ToString();
        }

        public void SetText(string newText)
        {
            countLabel.text = newText;
        }

        private void InitMinMax(string name, int min, int max, Resource res = null, Sprite icon = null, bool isSub = false)
        {
            if (nameLabel != null)
            {
                // The name is cleared first so that a reused container does not keep an old name
                // when the new name is empty.
                nameLabel.text = string.Empty;
            }
            
            // An explicit sprite wins over the resource icon; with neither, the previous sprite
            // stays.
            if (icon != null)
            {
                iconImage.sprite = icon;
            }
            else if (res != null)
            {
                // Unlike Init, the player check passed to GetIconForResource is always false here.
                iconImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForResource(res.type, false, isSub);
            }

            if (nameLabel != null && !string.IsNullOrEmpty(name))
            {
                nameLabel.text = name;
            }
           
            var minValue = min;
            var maxValue = max;
            if (res != null)
            {
                minValue = res.count;
                maxValue = res.maxCount;
            }
            // min 2 and max 5 show "2 - 5"; min 3 and max 3 show just "3".
            if (minValue != maxValue)
            {
                countLabel.text = minValue + " - " + maxValue;
            }
            else
            {
                countLabel.text = minValue.ToString();
            }
        }

        private void SetNull()
        {
            iconImage.gameObject.SetActive(false);
            if (nameLabel != null)
            {
                nameLabel.gameObject.SetActive(false);
            }
            countLabel.text = "NULL";
        }
    }
}
