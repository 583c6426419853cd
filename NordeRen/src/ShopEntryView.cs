/*
 * Fills one shop tile from a ShopEntry, then wires its click callback and either a sale price
 * block or a plain sticker. Chest tiles get a chest name, an icon, a price in a resource and, for
 * some chest types, a special material. Resource tiles take their icon and effect material from
 * the last dot-separated part of the uid, and show the pack count and a prebuilt cost string.
 * Missing chest or resource reward data destroys the tile's GameObject.
 */
using System;
using TypeDefs.Character;
using TypeDefs.Consumables;
using TypeDefs.Resources;
using TypeDefs.Shop;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
	public class ShopEntryView : MonoBehaviour
	{
		public Image bgImage;
		public Text nameLabel, numLabel;
		public Image iconImage;
		public Text resLabel;
		public Image resIcon;
		public Button button;
		public Image border;
		public Color resTextColor;

		[Header("Sticker")]
		public Image stickerImage;
		public Text stickerText;
		public Sprite[] stickerSprites;

		public Sprite chestBG;
		public Sprite chestBorder;

		public Transform resContainer;
		public Transform stickerContainer;
		public Text stickerSaleWordLabel;
		public Transform oldPriceContainer;
		public Image oldResImage;
		public Image newResImage;
		public Text oldPriceLabel;
		public Text newPriceLabel;


		public void Init(ShopEntry shopEntry, UnityAction<ShopEntry> clickCallback)
		{
			if (shopEntry == null || shopEntry.reward == null)
			{
				return;
			}

			if (shopEntry.type == ShopEntry.ShopEntryType.CHEST)
			{
				// Without a chest type the tile cannot be named or given an icon, so it is
				// removed.
				if (shopEntry.reward.chests == null || shopEntry.reward.chests.Count == 0)
				{
					GameLogger.Log("Chest reward.chests is null!", GameLogger.LogLevel.ERROR);
					Destroy(gameObject);
					return;
				}

				if (chestBG != null)
				{
					bgImage.sprite = chestBG;
					bgImage.color = Color.white;
				}

				border.sprite = chestBorder;
				// The key comes from the chest type; for example, LEGENDARY gives
				// "SID_CHEST_LEGENDARY_NAME".
				nameLabel.text = VLocale.Instance.Text($"SID_CHEST_{shopEntry.reward.chests[0]}_NAME");
				resLabel.color = resTextColor;

				if (shopEntry.cost != null)
				{
					var res = shopEntry.cost;

					iconImage.sprite = VAssets.Instance.GetIconForChestShop(shopEntry.reward.chests[0]);
					resIcon.sprite = VAssets.Instance.GetIconForResource(res.type);
					resLabel.text = res.count.ToString();
					// The chest material is applied only when a cost exists.
					SetChestEffect(shopEntry.reward.chests[0]);
				}
				else
				{
					GameLogger.Log("Chest cost is null!", GameLogger.LogLevel.ERROR);
					resLabel.text = "-";
					resIcon.gameObject.SetActive(false);
				}
			}
			else if (shopEntry.type == ShopEntry.ShopEntryType.RES)
			{
				if (shopEntry.reward.ress != null && shopEntry.reward.ress.Count > 0)
				{
					var res = shopEntry.reward.ress[0];
					// A uid shaped like "a.b.c" yields "c", which picks both the icon and the
					// "c_Effect" material.
					var parsedName = shopEntry.uid.Split('.');

					// Split always returns at least one element, so this test always passes.
					if (parsedName.Length > 0)
					{
						string name = parsedName[parsedName.Length - 1];
						var icon = VAssets.Instance.GetIconForShopItem(name);

						nameLabel.gameObject.SetActive(false);
						numLabel.gameObject.SetActive(true);
						numLabel.text = res.count.ToString();
						resIcon.sprite = icon;
						iconImage.sprite = icon;
						SetGemsEffect(name);
					}
				}
				else
				{
					GameLogger.Log("ShopEntry " + shopEntry.uid + " dont have ress!", GameLogger.LogLevel.ERROR);
					// Unity's Destroy is deferred, so the code below still runs on this tile.
					Destroy(gameObject);
				}

				// Resource packs show their price as text only, so the resource icon is hidden.
				resLabel.text = shopEntry.costString;
				resIcon.gameObject.SetActive(false);
			}

			if (clickCallback != null)
			{
				// The click listener captures this local copy of the entry.
				var tempShopEntry = shopEntry;
				button.onClick.AddListener(() => clickCallback(tempShopEntry));
			}

			if (shopEntry.sale)
			{
				SetSaleSticker(shopEntry);
			}
			else
			{
				SetSticker(shopEntry);
			}
		}

		private void SetSaleSticker(ShopEntry shopEntry)
		{
			// A sale replaces the normal price area with the sale sticker block.
			resContainer.gameObject.SetActive(false);
			stickerContainer.gameObject.SetActive(true);

			// The sticker value is used as a localisation prefix; for example, sticker "S" reads
			// "S_SALE_WORD" and "S_OLD_PRICE".
			stickerSaleWordLabel.text = VLocale.Instance.Text($"{shopEntry.sticker}_SALE_WORD");
			oldPriceContainer.gameObject.SetActive(true);
			oldPriceLabel.text = VLocale.Instance.Text($"{shopEntry.sticker}_OLD_PRICE");

			if (shopEntry.type == ShopEntry.ShopEntryType.RES)
			{
				// Resource prices are plain strings, so neither price shows a resource icon.
				newResImage.gameObject.SetActive(false);
				oldResImage.gameObject.SetActive(false);
				newPriceLabel.text = shopEntry.costString;
			}
			else if (shopEntry.type == ShopEntry.ShopEntryType.CHEST)
			{
				newPriceLabel.text = shopEntry.cost.count.ToString();

				var icon = VAssets.Instance.GetIconForResource(shopEntry.cost.type);

				// Chest sales show the same resource icon next to the old price and the new price.
				oldResImage.sprite = icon;
				newResImage.sprite = icon;
			}
		}

		private void SetSticker(ShopEntry shopEntry)
		{
			if (string.IsNullOrEmpty(shopEntry.sticker))
			{
				return;
			}

			if (stickerImage == null || stickerSprites == null || stickerText == null)
			{
				return;
			}

			stickerImage.gameObject.SetActive(true);
			stickerText.text = VLocale.Instance.Text(shopEntry.sticker);

			// stickerSprites must be ordered as best value, most popular, new. Any other key hides
			// the image, but its localised text is already set.
			switch (shopEntry.sticker)
			{
				case "SID_SHOP_STICKER_BEST_VALUE":
					stickerImage.sprite = stickerSprites[0];
					break;
				case "SID_SHOP_STICKER_MOST_POPULAR":
					stickerImage.sprite = stickerSprites[1];
					break;
				case "SID_SHOP_STICKER_NEW":
					stickerImage.sprite = stickerSprites[2];
					break;
				default:
					stickerImage.gameObject.SetActive(false);
					break;
			}
		}

		private void SetChestEffect(ChestInfo.ChestType chestType)
		{
			switch (chestType)
			{
				// Only these three chest types get a material; all other types keep their default
				// one.
				case ChestInfo.ChestType.LEGENDARY:
				case ChestInfo.ChestType.Special_1:
				case ChestInfo.ChestType.Special_2:
					string path = $"SHOP_BOX_{chestType}_MAT";
					iconImage.material = VAssets.Instance.GetPrefabFromAssetBundle<Material>("shop", path);
					break;
			}
		}

		private void SetGemsEffect(string prefix)
		{
			if (!string.IsNullOrEmpty(prefix))
			{
				// For example, prefix "c" loads the material "c_Effect" from the "shop" bundle.
				string path = $"{prefix}_Effect";
				iconImage.material = VAssets.Instance.GetPrefabFromAssetBundle<Material>("shop", path);
			}
		}
	}
}
