/*
 * Fills a reward cell with a resource, consumable, chest or subscription icon and its labels, and
 * can scale itself in, size its layout entry or become clickable. Each Init variant sets only the
 * parts it needs, so parts set by an earlier call stay as they were.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class ResRect : MonoBehaviour
	{
		private const float SCALEIN_TIME_SEC = 0.5f;

		public Image resIcon;

		public Text numLabel;

		public Text chestNameLabel;

		public GameObject consumableContainer;

		public Material defaultMaterial;
		public Sprite goldSprite;
		public Sprite subSprite;

		public void Init(TypeDefs.Resources.Resource res, bool isShowNumLabel = true)
		{
			resIcon.sprite = VAssets.Instance.GetIconForResourceBig(res.type, true, false);
			numLabel.gameObject.SetActive(isShowNumLabel);
			numLabel.text = res.count.ToString();
		}

		/// <summary>
		/// Shows a resource amount with an optional bonus appended in bonusColor; for a res count
		/// of 50 and a bonus count of 10 the label ends "50 + 10", with the " + " and the "10"
		/// coloured.
		/// </summary>
		public void Init(TypeDefs.Resources.Resource res, TypeDefs.Resources.Resource resBonus, Color bonusColor)
		{
			Text t = numLabel;

			if (res != null)
			{
				resIcon.sprite = VAssets.Instance.GetIconForResourceBig(res.type, true, false);

				// Gold uses its own sprite and writes into chestNameLabel in place of numLabel; a
				// gold count of zero or less shows the daily-limit text and skips the bonus.
				if (res.type == TypeDefs.Resources.ResType.GOLD)
				{
					numLabel.gameObject.SetActive(false);

					resIcon.sprite = goldSprite;

					t = chestNameLabel;

					if (res.count <= 0)
					{
						SetGoldLimitInfo();
						return;
					}
				}

				t.gameObject.SetActive(true);
				t.text = res.count.ToString();
			}
			else if (resBonus != null && resBonus.count > 0)
			{
				// With no base resource the icon follows the bonus type, and the bonus is then
				// appended to numLabel as it stands.
				resIcon.sprite = VAssets.Instance.GetIconForResourceBig(resBonus.type, true, false);
			}

			if (resBonus != null && resBonus.count > 0)
			{
				string hexBonusColor = ColorUtils.ColorToHex(bonusColor);

				// The separator is added only when the label already has text.
				if (!string.IsNullOrEmpty(t.text))
				{
					t.text += string.Format("<color={0}> + </color>", hexBonusColor);
				}

				t.text += string.Format("<color={0}>{1}</color>", hexBonusColor, resBonus.count);
			}
		}

		public void InitConsumable(string consumable, int num)
		{
			consumableContainer.SetActive(true);
			consumableContainer.transform.Find("IconImage").GetComponent<Image>().sprite = VAssets.Instance.GetIconForConsumable(consumable);

			resIcon.gameObject.SetActive(false);

			numLabel.text = num.ToString();
		}

		public void InitChest(TypeDefs.Consumables.ChestInfo.ChestType chestType, bool isShowName = true, bool isShowNum = false, int num = 0)
		{
			resIcon.sprite = VAssets.Instance.GetIconForChest(chestType);

			numLabel.gameObject.SetActive(isShowNum);
			numLabel.text = num.ToString();

			chestNameLabel.gameObject.SetActive(isShowName);

			// CHEST_0 gets a generic caption; other types build a locale key from the enum name,
			// so a type named CHEST_1 would look up SID_CHEST_CHEST_1_NAME.
			if (chestType == TypeDefs.Consumables.ChestInfo.ChestType.CHEST_0)
			{
				chestNameLabel.text = VLocale.Instance.Text("SID_COULD_BE_CHEST");
			}
			else
			{
				chestNameLabel.text = VLocale.Instance.Text("SID_CHEST_" + chestType + "_NAME");
			}
		}

		public void InitSubscription()
		{
			numLabel.text = VLocale.Instance.Text("SID_VIPACCOUNT");
			resIcon.sprite = subSprite;
		}

		public void ShowWithAnimation(float delayBeforeSec)
		{
			// Starts from zero scale and grows to full size over half a second with an overshoot
			// ease, after the given delay.
			transform.localScale = Vector3.zero;
			transform.DOScale(Vector3.one, SCALEIN_TIME_SEC).SetEase(Ease.OutBack).SetDelay(delayBeforeSec);
		}

		public void SetPreferredSize(float width, float height)
		{
			LayoutElement layoutElement = gameObject.GetComponent<LayoutElement>();
			layoutElement.preferredWidth = width;
			layoutElement.preferredHeight = height;
		}

		public void SetGoldLimitInfo()
		{
			resIcon.material = defaultMaterial;
			chestNameLabel.gameObject.SetActive(true);
			chestNameLabel.text = VLocale.Instance.Text("SID_DAILY_LIMIT_REACHED");
		}

		public void AddButton(UnityEngine.Events.UnityAction callback)
		{
			// Adds the button together with ButtonAnimation and ButtonClickSound components.
			Button b = gameObject.AddComponent<Button>();
			b.onClick.AddListener(callback);

			gameObject.AddComponent<ButtonAnimation>();
			gameObject.AddComponent<ButtonClickSound>();
		}
	}
}
