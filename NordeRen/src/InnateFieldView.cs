/*
 * Fills a talent view's name, description and icon from localized strings and a talent icon, all
 * keyed by the given character UID.
 */
using UnityEngine;
using UnityEngine.UI;


namespace NordeRen
{
	public class InnateFieldView : MonoBehaviour
	{
		public Text nameLabel;
		public Text descLabel;
		public Image icon;

		public void Init(string charUID)
		{
			nameLabel.text = VLocale.Instance.Text("SID_TALENT_" + charUID + "_NAME");
			descLabel.text = VLocale.Instance.Text("SID_TALENT_" + charUID + "_DESC");
			icon.sprite = VAssets.Instance.GetIconForTalent(charUID);
		}
	}
}
