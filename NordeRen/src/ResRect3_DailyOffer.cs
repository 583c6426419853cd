/*
 * One cell of a daily offer, showing a single reward as gold or gems, a consumable, a piece of
 * gear or an SM card, along with a cost and a buy button. Each Init method hides the plain
 * resource icon as needed and turns on the container for its reward kind. ShowWithAnimation pops
 * the cell in with a sound, and SetInactive greys it out and labels it as bought.
 */
using System;
using DG.Tweening;
using TypeDefs;
using TypeDefs.Character;
using TypeDefs.Craft;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class ResRect3_DailyOffer : MonoBehaviour
	{
		public const float SCALEIN_TIME_SEC = 0.25f;

		public Sprite[] bcgrSpritesArray;

		public Sprite[] borderSpritesArray;

		public Sprite goldSprite;

		public Sprite gemsSprite;

		public Image bcgrImage;

		public Image borderImage;

		public Image resImage;

		public Text numLabel;

		public Image bgScrollEffect;

		public GameObject consumableContainer;

		public Image consumableImage;

		public GameObject gearContainer;

		public Image gearModifierImage;

		public Text gearModifierLabel;

		public CharItemsIcon gearViewPrefab;

		private CharItemsIcon _gearView;

		public CharItemsIcon smContainer;

		public Text smNumLabel;

		public GameObject newMark;

		public Image costResImage;

		public Text costLabel;

		public Button btn;

		public Material grayScaleMat;

		public void InitRes(Resource res, bool hideBackground = false)
		{
			// Any type other than GOLD gets the gems sprite.
			if (res.type == ResType.GOLD)
			{
				this.resImage.sprite = this.goldSprite;
			}
			else
			{
				this.resImage.sprite = this.gemsSprite;
			}
			this.numLabel.text = "+" + res.count;
			if (hideBackground)
			{
				// Hides this cell's own background Image and its border, leaving the icon and
				// count.
				this.GetComponent<Image>().enabled = false;
				this.borderImage.enabled = false;
			}
		}

		public void InitConsum(string consumUID, int count)
		{
			this.resImage.gameObject.SetActive(false);
			this.consumableContainer.SetActive(true);
			this.numLabel.text = "+" + count;
			this.consumableImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForConsumable(consumUID);
		}

		public void InitGear(Gear gear)
		{
			this.resImage.gameObject.SetActive(false);
			this.numLabel.gameObject.SetActive(false);
			this.gearContainer.SetActive(true);
			// The gear view is created on first use and reused by later calls.
			if (this._gearView == null)
			{
				this._gearView = UnityEngine.Object.Instantiate<CharItemsIcon>(this.gearViewPrefab, this.gearContainer.transform, false);
			}
			this._gearView.InitGear(gear, null, true, -1, false);
			// Keeps the gear icon from taking pointer input meant for the cell.
			this._gearView.GetComponent<CanvasGroup>().blocksRaycasts = false;
			// Only the first boost is shown; gear with no boosts hides the modifier image's parent
			// and logs a warning.
			if (gear.boost != null && gear.boost.Count > 0)
			{
				Modifier modifier = gear.boost[0];
				this.gearModifierImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForStat(modifier.type.ToString());
				this.gearModifierLabel.text = "+" + modifier.amount;
			}
			else
			{
				GameLogger.Log("Gear dont have any modifier", GameLogger.LogLevel.WARNING);
				this.gearModifierImage.transform.parent.gameObject.SetActive(false);
			}
		}

		public void InitSM(string uid, int count, bool isBoughtOrGot)
		{
			this.resImage.gameObject.SetActive(false);
			this.numLabel.gameObject.SetActive(false);
			this.smContainer.gameObject.SetActive(true);
			SMBase smbase = AMonoSingleton<VConfigs>.Instance.GetSMBase(uid);
			// The containers are already switched when this returns, so the SM slot is left
			// without card data.
			if (smbase == null)
			{
				GameLogger.Log("The SMBase is null for " + uid, GameLogger.LogLevel.ERROR);
				return;
			}
			this.smContainer.InitSM(smbase, null, true, true, true);
			this.smContainer.GetComponent<CanvasGroup>().blocksRaycasts = false;
			this.smNumLabel.text = "x" + count;
			Color colorForSmType = AMonoSingleton<VUI>.Instance.GetColorForSmType(smbase.type, false);
			// The type colour is made fully opaque for the count label.
			colorForSmType.a = 1f;
			this.smNumLabel.color = colorForSmType;
			int smcurrentCardsCount = AMonoSingleton<NordeRen>.Instance.User.GetSMCurrentCardsCount(uid);
			if (!isBoughtOrGot)
			{
				this.newMark.gameObject.SetActive(false);
			}
			// Marks the card as new when the user bought or got it, the count equals what the user
			// now holds, and its level is 1 or below; getting 3 cards while now holding 3 means
			// these are the first ones.
			if (isBoughtOrGot && count == smcurrentCardsCount && smbase.lvl.lvl <= 1)
			{
				this.newMark.SetActive(true);
				AMonoSingleton<NordeRen>.Instance.User.AddNewSpecial(uid);
			}
		}

		public void ShowWithAnimation(float delayBeforeSec)
		{
			base.transform.localScale = Vector3.zero;
			// Scales from zero to full size over SCALEIN_TIME_SEC with an overshooting ease. The
			// sound plays when the tween starts, after the delay, and is skipped if no VSound
			// exists.
			base.transform.DOScale(Vector3.one, SCALEIN_TIME_SEC).SetEase(Ease.OutBack).SetDelay(delayBeforeSec).OnStart(delegate
			{
				if (AMonoSingleton<VSound>.Exist)
				{
					AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.CARD_SHOW);
				}
			});
		}

		public void SetInactive()
		{
			// Without a grayscale material nothing changes, not even the cost label or the button.
			if (this.grayScaleMat != null)
			{
				this.bcgrImage.material = this.grayScaleMat;
				this.borderImage.material = this.grayScaleMat;
				if (this._gearView != null)
				{
					this._gearView.SetGearGrayScale(this.grayScaleMat);
				}
				this.gearModifierImage.material = this.grayScaleMat;
				this.gearModifierLabel.color = Color.gray;
				this.costResImage.gameObject.SetActive(false);
				this.costLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_BOUGHT");
				this.costLabel.color = Color.gray;
				this.smContainer.smIconImage.material = this.grayScaleMat;
				this.smContainer.smNormalBcgrImage.material = this.grayScaleMat;
				this.smContainer.smLevelContainer.material = this.grayScaleMat;
				this.smContainer.smCountImage.material = this.grayScaleMat;
				this.smNumLabel.color = Color.gray;
				this.smContainer.smManaContainer.GetComponent<Image>().material = this.grayScaleMat;
				this.resImage.material = this.grayScaleMat;
				this.numLabel.color = Color.gray;
				this.bgScrollEffect.enabled = false;
				// Removes the button's runtime listeners so the bought offer stops responding to
				// clicks.
				this.btn.onClick.RemoveAllListeners();
			}
		}
	}
}
