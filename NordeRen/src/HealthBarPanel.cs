/*
 * Drives a character's floating status panel, which follows a world anchor on screen and shows
 * health, armor, damage, active effect icons, turns to wait, name, sticker bubbles and popups for
 * health changes. InitHPPanel must be called once before the update methods. It creates the three
 * TextChangeValue components and the effect dictionary, and stores the maximum health, base damage
 * and last known health that later calls compare against. Effects are counted per sprite name, so
 * repeated effects share one icon whose count goes up or down. Health popups are queued through a
 * shared delay, so changes close together appear one after another.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TypeDefs.Character;
using TypeDefs.Combat;
using TypeDefs.General.Matchmaking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using NordeRen;
using TypeDefs.General;
using TypeDefs;
using static TypeDefs.Character.Modifier;
using ActiveEffect = NordeRen.ActiveEffect;

namespace NordeRen
{
	public class HealthBarPanel : MonoBehaviour
	{
		/// <summary>
		/// The sticker bubble grows for this long, stays for STICKER_SHOW_TIME_SEC, then shrinks
		/// for the same time.
		/// </summary>
		private const float STICKER_SCALE_DURATION_SEC = 0.3f;
		private const float STICKER_SHOW_TIME_SEC = 3f;

		public Text hpText;
		public Slider hpSlider;
		public Image hpSliderFill;
		public Transform upperContainer;
		public Transform hpContainer;
		public Transform ancorPoint;
		public Transform goodEffectsContainer;
		public Transform badEffectsContainer;
		public Text armorText;
		public Text dmgText;
		public float LifeBarVerticalOffset = 0.0f;
		public Image turnsLeftIcon;
		public Button selectOpponentButton;
		public Text waitTurnsText;
		public Text nameLabel;
		public Image turnTimerImage;
		public Image invisibleImage;
		public float lerpAmount = 0.09f;
		public CombatCharacterInfoPanel characterInfoPanel;
		public Transform stickerBubble;
		public Image stickerImage;

		/// <summary>
		/// hpColors needs three entries (high, middle and low health) and nameColors two (own team,
		/// other team), as indexed by GetHPColor and InitHPPanel.
		/// </summary>
		public Color[] hpColors;
		public Color[] nameColors;
		public Color[] dmgArmorColors;

		public GameObject hpChangingGO;

		[HideInInspector] public string playersName = string.Empty;

		private int _maxHealth;
		/// <summary>
		/// Raw health from the last update, possibly negative, used to compute the change in
		/// UpdateHealth.
		/// </summary>
		private int _lastKnownHealth;
		private bool _isStickerShown = false;
		private bool _isGroup;
		private int _baseDamage;
		private TextChangeValue _armorChange;
		private TextChangeValue _damageChange;
		private TextChangeValue _hpChange;

		private const float HP_ANIMATION_DELAY = 0.5f;
		/// <summary>
		/// Total delay of the popups still pending, shared by all HpAnimationDelayCoroutine runs.
		/// </summary>
		private float _hpCurrentDelay;

		/// <summary>
		/// Keyed by effect sprite name; each value holds its own stack count.
		/// </summary>
		private Dictionary<string, ActiveEffect> activeEffects;

		private void LateUpdate()
		{
			var pos = ancorPoint.transform.position + new Vector3(0.0f, LifeBarVerticalOffset, 0f);
			pos = Camera.main.WorldToScreenPoint(pos);
			// With the default lerpAmount, each frame closes 9% of the remaining gap, so the panel
			// trails the anchor smoothly instead of snapping to it.
			upperContainer.position =  Vector3.Lerp(upperContainer.position, pos, lerpAmount);
		}

		public void InitHPPanel(CombatCharacter cc, int myTeamID, Transform ancor, float offset, PlayerInfo playerInfo, UnityAction<int> selectOpponentCallback = null)
		{
			// Damage colour is judged against this starting DMG modifier value.
			_baseDamage = cc.GetMFValue(ModifierType.DMG);
			ancorPoint = ancor;

			// Zero keeps the offset already set on the component.
			if(offset != 0.0f)
			{
				LifeBarVerticalOffset = offset;
			}
			
			_maxHealth = cc.MaxHP;

			_armorChange = gameObject.AddComponent<TextChangeValue>();
			_damageChange = gameObject.AddComponent<TextChangeValue>();
			_hpChange = gameObject.AddComponent<TextChangeValue>();

			_armorChange.Init(armorText, cc.armor);
			_damageChange.Init(dmgText, cc.dmg);
			_hpChange.Init(hpText, cc.HP);

			// Also sets _lastKnownHealth, so the first UpdateHealth measures its change from the
			// starting HP.
			UpdateHPTextAndSlider(cc.HP);

			activeEffects = new Dictionary<string, ActiveEffect>();
			if(cc.Effects != null && cc.Effects.Count > 0)
			{
				foreach(var effect in cc.Effects)
				{
					ProcessEffect(effect, true);
				}
			}
			else
			{
				GameLogger.Log("No active effects", GameLogger.LogLevel.VERBOSE);
			}

			// Own-team characters always show their bar; others show it only while visible, and
			// otherwise the invisible marker shows.
			MakeHPBarVisible(cc.visible || cc.teamId == myTeamID);
			UpdateArmorPanel(cc.armor, cc.dmg);

			_isGroup = AMonoSingleton<NordeRen>.Instance.MM.ArenaProps.combatType == TypeDefs.Combat.ArenaProperties.CombatType.GROUP;
			if (_isGroup)
			{
				UpdateTurnIndication(cc);
			}
			else
			{
				turnsLeftIcon.enabled = false;
				waitTurnsText.enabled = false;
			}

			if (playerInfo == null)
			{
				GameLogger.Log("No PlayerInfo for characater " + cc.ID, GameLogger.LogLevel.ERROR);
			}
			else
			{
				playersName =  playerInfo.name;
			}

			nameLabel.text = string.IsNullOrEmpty(playersName) ? cc.Name : playersName;
			nameLabel.color = cc.teamId == myTeamID ? nameColors[0] : nameColors[1];

			EnableSelectOpponentButton(false);
			if (selectOpponentCallback != null)
			{
				// The listener passes cc.id, captured when the panel is set up.
				selectOpponentButton.onClick.AddListener(() => selectOpponentCallback.Invoke(cc.id));
			}

			Button hpBarButton = upperContainer.GetComponent<Button>();
			// Clicking the bar opens the info panel only outside the tutorial and only when player
			// info exists.
			if(hpBarButton != null && playerInfo !=null && !AMonoSingleton<TutorialManager>.Exist)
	        {
				hpBarButton.onClick.AddListener(() => OnHPBarClick(playerInfo.character, playersName, cc.ID, cc.teamId == myTeamID));
	        }
		}

		public void ShowSticker(StickerType stickerType)
		{
			stickerBubble.gameObject.SetActive(true);
			stickerImage.sprite = AMonoSingleton<VAssets>.Instance.GetStickerSprite(stickerType.ToString());

			// A new sticker that arrives while one is showing cancels the running tween and the
			// pending hide, so the new one starts again from zero scale. The coroutine is started
			// and stopped by the name "HideSticker", which must match the method's name.
			if (_isStickerShown)
			{
				stickerBubble.DOKill();
				StopCoroutine("HideSticker");
			}

			_isStickerShown = true;
			stickerBubble.localScale = Vector3.zero;
			stickerBubble.DOScale(1.7f, STICKER_SCALE_DURATION_SEC).OnComplete(OnCompleteStickerScaleIn);
		}

		private void OnCompleteStickerScaleIn()
		{
			StartCoroutine("HideSticker");
		}

		private void OnCompleteStickerScaleOut()
		{
			stickerBubble.gameObject.SetActive(false);
			_isStickerShown = false;
		}

		private IEnumerator HideSticker()
		{
			yield return new WaitForSeconds(STICKER_SHOW_TIME_SEC);
			stickerBubble.DOScale(0f, STICKER_SCALE_DURATION_SEC).OnComplete(OnCompleteStickerScaleOut);
		}

		public void UpdateHealth(int health)
		{
			// For example, a last known value of 20 and a new value of 15 give -5; an unchanged
			// value returns without a popup.
			var delta = health - _lastKnownHealth;
			if(delta == 0)
			{
				return;
			}

			UpdateHPTextAndSlider(health);

			// The popup runs only while the health bar itself is shown, so hidden characters
			// reveal no health changes.
			if(hpContainer.gameObject.activeSelf)
			{
				RunHPAnimation(delta);
			}
		}

		private void UpdateHPTextAndSlider(int health)
		{
			_lastKnownHealth = health;
			// The display is clamped at zero while _lastKnownHealth keeps the raw value: health of
			// -5 after 20 shows 0 and a popup of -25.
			health = health > 0 ? health : 0;
			_hpChange.UpdateValue(health);
			hpSlider.value = (float)health / (float)_maxHealth;
			Color hpColor = GetHPColor(health);
			hpSliderFill.color = hpColor;
			hpText.color = hpColor;
		}

		private void RunHPAnimation(int delta)
		{
			StartCoroutine(HpAnimationDelayCoroutine(delta));
		}

		private IEnumerator HpAnimationDelayCoroutine(int delta)
		{
			// Each run waits for the delay built up by earlier pending runs and adds 0.5 s for
			// itself, so three changes in one frame pop at 0, 0.5 and 1 s. The 0.5 is released
			// only after a further wait, which keeps later changes spaced as well.
			var currDelay = _hpCurrentDelay;
			_hpCurrentDelay += HP_ANIMATION_DELAY;
			yield return new WaitForSeconds(currDelay);
			
			GameObject hp = Instantiate(hpChangingGO, upperContainer, false);
			Text text = hp.GetComponentInChildren<Text>();

			if (delta > 0)
			{
				hp.GetComponent<Animator>().SetTrigger("Inc");
				text.text = "+" + delta;
			}
			else
			{
				hp.GetComponent<Animator>().SetTrigger("Dec");
				// A negative int already carries its minus sign.
				text.text = "" + delta;
			}

			yield return new WaitForSeconds(_hpCurrentDelay);
			_hpCurrentDelay -= HP_ANIMATION_DELAY;
		}

		private void MakeHPBarVisible(bool visible)
		{
			hpContainer.gameObject.SetActive(visible);
			invisibleImage.enabled = !visible;
		}

		public void DisableHPBar(bool disableName = false)
		{
			hpContainer.gameObject.SetActive(false);
			invisibleImage.enabled = false;
			if(disableName)
			{
				nameLabel.enabled = false;
				turnTimerImage.enabled = false;
			}
		}

		private Color GetHPColor(int health)
		{
			// With a maximum of 100, a value of 80 picks hpColors[0], 50 and exactly 75 pick [1],
			// and 20 picks [2].
			if (health > 0.75f * _maxHealth)
			{
				return hpColors[0];
			}
			if (health < 0.25f * _maxHealth)
			{
				return hpColors[2];
			}
			return hpColors[1];
		}

		private Color GetArmorColor(int armor)
		{
			if (armor == 0)
			{
				return Color.white;
			}
			return armor > 0 ? Color.green : Color.red;
		}

		private Color GetDMGColor(int dmg)
		{
			if (dmg == _baseDamage)
			{
				return Color.white;
			}
			return dmg > _baseDamage ? Color.green : Color.red;
		}

		public void AddRemoveEffect(CombatCharacter cc, bool self, Effect effect, bool toAdd)
		{
			// While the bar is shown, the effect is applied only if the character is visible or
			// self is true; otherwise the bar is hidden. While the bar is hidden and the character
			// is visible, the whole effect list is rebuilt from cc instead.
			if (hpContainer.gameObject.activeSelf)
			{
				if(cc.visible || self)
				{
					ProcessEffect(effect, toAdd);
					UpdateArmorPanel(cc.armor, cc.dmg);
				}
				else
				{
					MakeHPBarVisible(false);
				}
			}
			else if (cc.visible)
			{
				UpdateAllEffects(cc);
			}
		}

		private void ProcessEffect(Effect effect, bool toAdd)
		{
			// Effects without a sprite name have no icon and are skipped; the sprite name is also
			// the dictionary key.
			if (effect.spriteName == null || effect.spriteName.Length == 0)
			{
				return;
			}
			if (toAdd)
			{
				AddEffect(effect.spriteName, effect.impact == TypeDefs.Character.EValsBase.Impact.POSITIVE);
			}
			else
			{
				RemoveEffect(effect.spriteName);
			}
		}

		private void UpdateAllEffects(CombatCharacter cc)
		{
			// Hides the bar again for a dead character.
			MakeHPBarVisible(cc.Live);

			DeleteAllEffects();

			foreach (var effect in cc.Effects)
			{
				ProcessEffect(effect, true);
			}
			UpdateArmorPanel(cc.armor, cc.dmg);
		}

		public void UpdateArmorPanel(int armor, int damage)
		{
			// A null armorText skips both the armor and the damage updates.
			if (armorText != null)
			{
				_armorChange.UpdateValue(armor);
				_damageChange.UpdateValue(damage);
				armorText.color = GetArmorColor(armor);
				dmgText.color = GetDMGColor(damage);
			}
		}

		private void AddEffect(string uid, bool isPositive)
		{
			// A duplicate effect increments the existing icon rather than creating a second one; a
			// new icon goes to the good or bad container according to its impact.
			if (activeEffects.ContainsKey(uid))
			{
				activeEffects[uid].Increase();
			}
			else
			{
				GameObject go = Instantiate(AMonoSingleton<VAssets>.Instance.GetGeneralUIPrefab("ActiveEffect"), isPositive ? goodEffectsContainer : badEffectsContainer, false);
				go.GetComponent<ActiveEffect>().Init(uid, isPositive);
				activeEffects.Add(uid, go.GetComponent<ActiveEffect>());
			}
		}

		private void RemoveEffect(string uid)
		{
			if (!activeEffects.ContainsKey(uid))
			{
				GameLogger.Log(playersName + " doesn't have this effect on him " + uid, GameLogger.LogLevel.ERROR);
			}
			else
			{
				// Only the last stack destroys the icon and frees the key; removing an unknown key
				// logs an error and changes nothing.
				if (activeEffects[uid].Amount > 1)
				{
					activeEffects[uid].Decrease();
				}
				else
				{
					activeEffects[uid].DestroyEffect();
					activeEffects.Remove(uid);

				}
			}
		}

		private void DeleteAllEffects()
		{
			// The dictionary is replaced and every child of both containers is destroyed,
			// including any children it did not track.
			activeEffects = new Dictionary<string, ActiveEffect>();

			foreach(Transform go in goodEffectsContainer)
			{
				Destroy(go.gameObject);
			}

			foreach(Transform go in badEffectsContainer)
			{
				Destroy(go.gameObject);
			}
		}

		public void UpdateTurnIndication(CombatCharacter cc)
		{
			if(!_isGroup)
			{
				return;
			}

			// For a null or dead character only the icon is hidden; waitTurnsText keeps its text.
			if(cc is null || !cc.Live)
			{
				turnsLeftIcon.enabled = false;
				return;
			}

			// Turns to wait are shown only in the NOT_YET phase; any other phase clears the text.
			if(cc.phase == CombatCharacter.Phase.NOT_YET)
			{
				turnsLeftIcon.enabled = true;
				waitTurnsText.text = cc.waitTurns.ToString();
			}
			else
			{
				turnsLeftIcon.enabled = false;
				waitTurnsText.text = string.Empty;
			}
		}

		public void EnableSelectOpponentButton(bool enabled = true)
		{
			selectOpponentButton.gameObject.SetActive(enabled);
		}

		private void OnHPBarClick(Character character, string playersName, int id, bool isMyTeam)
		{
			AMonoSingleton<CombatUI>.Instance.ShowCharacterInfoPanel(character, playersName, id, isMyTeam);
		}
	}
}
