/*
 * Shows one status-effect icon that flies in, keeps a stack count and flies out. Init sets the
 * start state and plays the entry animation. Increase and Decrease update the count label.
 * DestroyEffect plays the exit animation and then removes the GameObject.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class ActiveEffect : MonoBehaviour
	{
		public string UID { get; set; }
		public Image effectImage;
		public Text amountLabel;
		public bool isPositive;
		public int Amount { get; set; }
		
		private const float FADING_TIME = 1f;
		private const float FADING_DISTANCE = 40f;
		private const float SCALE_COEFF = 2.5f;
		
		public void Init(string name, bool positive)
		{
			this.UID = name;
			this.Amount = 1;
			this.isPositive = positive;
			
			// Zero-duration tweens make the icon invisible and 2.5 times larger at once, which is
			// the state the entry animation starts from.
			this.effectImage.DOFade(0, 0);
			this.effectImage.transform.DOScale(SCALE_COEFF, 0);
			
			this.effectImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForEffect(name);
			
			this.AnimateEffect(true);
		}
		
		public void Increase()
		{
			this.Amount++;
			
			var amount = this.Amount;
			
			// A single stack leaves the label blank; a second stack shows "x2".
			if (amount > 1)
				this.amountLabel.text = "x" + amount;
			else
				this.amountLabel.text = string.Empty;
		}

		public void Decrease()
		{
			this.Amount--;

			var amount = this.Amount;
			
			if (amount <= 1)
				this.amountLabel.text = string.Empty;
			else
				this.amountLabel.text = "x" + amount;
		}
		
		public void DestroyEffect() => this.AnimateEffect(false);

		/// <summary>
		/// Entry shifts the icon 40 units up for a positive effect or down for a negative one. Over
		/// one second it then moves back to local Y 0, fades in and shrinks to scale 1. Exit starts
		/// in place, moves to ±40, fades out and grows back to 2.5.
		/// </summary>
		private void AnimateEffect(bool toAdd)
		{
			float startYPosition = 0f;

			if (toAdd)
				startYPosition = this.isPositive ? FADING_DISTANCE : -FADING_DISTANCE;

			float endYPosition = 0f;
			
			if(!toAdd)
				endYPosition = this.isPositive ? FADING_DISTANCE : -FADING_DISTANCE;
			
			this.effectImage.transform.Translate(0, startYPosition, 0, Space.Self);

			var sequence = DOTween.Sequence();

			sequence.Join(this.effectImage.transform.DOLocalMoveY(endYPosition, FADING_TIME));
			sequence.Join(this.effectImage.DOFade(toAdd ? 1 : 0, FADING_TIME));
			sequence.Join(this.effectImage.transform.DOScale(toAdd ? 1 : SCALE_COEFF, FADING_TIME));

			if(!toAdd)
				sequence.OnComplete(() => Destroy(this.gameObject));
		}
	}
}
