/*
 * Drives the character-choice screen of the tutorial: Init fills the icon strip, spawns the
 * modifiers panel and effect under the character circle, shows the first figure and puts up the
 * tutorial pointer. Each icon click swaps the figure on the circle and refreshes the innate-field
 * and modifier views through SetShownCharacter. The Choose button plays a per-character animation
 * and camera move, then sends the choice to the server. OnChooseCharacterCallback stores the
 * returned collection and advances the tutorial. _activeFigureUID is the shared state that every
 * step reads, so it must be set before any figure, view or request uses it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using TypeDefs.Character;
using TypeDefs.Utils;

namespace NordeRen{
	public class ChooseFigurePanel : MonoBehaviour {
		//panels
		public Transform 				AllCharsIconsParent;
		public GameObject 				charIconPrefab;

		//buttons
		public Button 					chooseButton;

		//parents
		public Transform 				modifiersParent;
		public Transform 				characterCircle;

		//field timings description
		public Transform 				pointerParent;

		//view
		public InnateFieldView 			innateFieldView;

		//animator
		public Animator 				UIAnimator;
		public SceneLoaderLogo 			loaderLogo;
		/// <summary>
		/// Local position the main camera is tweened to after Choose is pressed, over
		/// CAM_SHIFT_DURATION seconds.
		/// </summary>
		public Vector3 					cameraEndPosition;

		/*******Private variables*******/
		private const float 			CAM_SHIFT_DURATION = 3f;

		/// <summary>
		/// Animator of the figure now on the circle, replaced on each swap; null until a figure
		/// with an Animator is spawned.
		/// </summary>
		private Animator 				_animator;
		private MainChracterVFX 		_charVFX;
		/// <summary>
		/// Character configs keyed by UID, taken from VConfigs in Init; every UID shown must be a
		/// key here, or the icon and modifier lookups throw.
		/// </summary>
		private Dictionary<string,CharInfo> _charInfoDict;

		private ModifiersContainer 		_modifiersContainer;

		/// <summary>
		/// Icon whose highlight is cleared on the next switch; set to the first valid icon by
		/// InitCharacterIcons.
		/// </summary>
		CollectionIcon 					_currentActiveCharIcon;
		private string 					_activeFigureUID;

		/// <summary>
		/// Lower bound on icons shown; Init tops up a shorter UID list from the config keys.
		/// </summary>
		private const int 				MIN_CHARS_NUM = 5;

		//flag for tutorial purposes = true when player turned on by the pointer
		private bool 					_isPointerShown;


		#region Public methods
		/// <summary>
		/// Stops both player-driven rotations of the circle, snaps it back to 90° on Y in 0.3 s,
		/// then runs the choose sequence.
		/// </summary>
		public void OnChooseButtonClick()
		{
			DeactivateUI ();

			// Without disabling these, the rotation scripts would keep turning the circle during
			// the tween and camera move.
			characterCircle.GetComponent<CollectionCharRotation> ().enabled = false;
			characterCircle.GetComponent<MenuCharRotation> ().enabled = false;

			characterCircle.DOLocalRotate (new Vector3 (0f, 90f, 0f), 0.3f);

			StartCoroutine (ChooseCoroutine ());
		}

		/// <summary>
		/// Only enables UIAnimator, letting its animation run on the choice UI.
		/// </summary>
		void DeactivateUI()
		{
			UIAnimator.enabled = true;
		}
		#endregion Public methods

		#region Private methods

		/// <summary>
		/// The first click after the pointer is shown hides it and reveals the Choose button. Init
		/// hides that button, and only this path turns it back on. Clicking the figure already
		/// shown does nothing further.
		/// </summary>
		private void OnCharIconClick(string uid, CollectionIcon cIcon)
		{
			if (_isPointerShown) {
				pointerParent.gameObject.SetActive (false);
				chooseButton.gameObject.SetActive (true);
				_isPointerShown = false;
			}

			if (uid == _activeFigureUID) 
				return;

			_currentActiveCharIcon.MakeSelectedColor (false);

			_currentActiveCharIcon = cIcon;

			VSound.Instance.PlayUISound (UISFXHelper.UISounds.CHANGE_FIGURINE);

			SetShownCharacter (uid);
		}

		/// <summary>
		/// Must run once, with the circle's child 0 reserved, since SetNewFigurine keeps only that
		/// child. The UID list is changed in place when short. With ["A","B"] and five or more
		/// config keys, keys not already listed are appended in dictionary order until the count
		/// reaches 5. It returns early and sets nothing up if configs are absent or no start point
		/// can be spawned.
		/// </summary>
		public void Init(List<string> uids)
		{
			if (!VConfigs.Exist || VConfigs.Instance.AllCharactersInfo == null) {
				GameLogger.Log ("VConfigs are null", GameLogger.LogLevel.ERROR);
				return;
			}

			this._charInfoDict = VConfigs.Instance.AllCharactersInfo.characters;

			VUI.Instance.DisableLoadingCanvas ();

			VSound.Instance.PlayMainSceneBG ();
			VSound.Instance.SetSoundVolume (0.5f);

			//init modifiers container
			GameObject modifiersPrefab = VAssets.Instance.GetGeneralUIPrefab ("ModifiersContainer");

			if (modifiersPrefab != null) {
				GameObject modifiersGo = Instantiate(modifiersPrefab, modifiersParent) as GameObject;

				_modifiersContainer = modifiersGo.GetComponent<ModifiersContainer> ();
			}

			//in case we are using the old version of the point
			if (characterCircle == null) {
				GameObject startPointPrefab = VAssets.Instance.GetTutorialPrefab ("StartPoint");

				GameObject startPointIns = Instantiate (startPointPrefab) as GameObject;

				if (startPointIns == null) {
					GameLogger.Log ("Cant find the starting point for prefabs!", GameLogger.LogLevel.VERBOSE);
					return;
				}

				characterCircle = startPointIns.transform.GetChild (0);
			} 

			//in case we still dont have enough characters to show in the panel
			if (uids.Count < MIN_CHARS_NUM) {
				GameLogger.Log("Not enough characters!", GameLogger.LogLevel.WARNING);
				// Keys are copied before looping so enumeration works on a snapshot.
				Dictionary<string,CharInfo> temp = new Dictionary<string, CharInfo>(VConfigs.Instance.AllCharactersInfo.characters);
				foreach (var key in temp.Keys) {
					if (!uids.Contains (key))
						uids.Add (key);

					if (uids.Count >= MIN_CHARS_NUM)
						break;
				}
			}

			//init character icons
			this.InitCharacterIcons (uids);

			//get resources
			GameObject mainVFX = VAssets.Instance.GetMainMenuCharacterVFX ();

			if (mainVFX != null) {
				GameObject mainVFXGo = Instantiate (mainVFX, characterCircle) as GameObject;
				if (mainVFXGo != null) {
					_charVFX = mainVFXGo.GetComponent<MainChracterVFX> ();
				}
			}

			// The first figure is shown without its special animation or selection sound.
			SetShownCharacter (uids [0], false);

			//hide Choose button
			chooseButton.gameObject.SetActive (false);

			//add on choose button Listener
			chooseButton.onClick.AddListener (OnChooseButtonClick);

			//set pointer
			this.SetPointer();
		}

		/// <summary>
		/// Order matters: the UID is stored first because both helpers read _activeFigureUID
		/// instead of taking it as an argument.
		/// </summary>
		private void SetShownCharacter(string charUID, bool animate = true)
		{
			_activeFigureUID = charUID;
			SetNewFigurine (animate);
			SetActiveFigureUI ();
		}

		/// <summary>
		/// A UID with no prefab falls back to the "MOVIEFUN" prefab, though the views still use the
		/// requested UID. Unity's Destroy is deferred to the end of the frame, so childCount stays
		/// fixed during the loop and every child after index 0 is removed. The new figure is placed
		/// with local coordinates, its collider enabled and the circle reset to 90° on Y.
		/// </summary>
		void SetNewFigurine(bool animate = true)
		{
			GameObject charPrefab = VAssets.Instance.GetCharacterPrefab(_activeFigureUID);

			if (charPrefab == null) {
				charPrefab = VAssets.Instance.GetCharacterPrefab ("MOVIEFUN");
			}

			if (charPrefab != null) {
				//destroy previous characters
				if (characterCircle.childCount > 1) {
					for (int i = 1; i < characterCircle.childCount; i++)
						Destroy (characterCircle.GetChild (i).gameObject);
				}

				GameObject charIns = Instantiate(charPrefab, characterCircle, false) as GameObject;

				if (charIns == null) {
					GameLogger.Log ("Character with the name " + _activeFigureUID + " not found!", GameLogger.LogLevel.ERROR);
					return;
				}
				charIns.GetComponent<BoxCollider> ().enabled = true;

				characterCircle.localEulerAngles = new Vector3 (0f, 90f, 0f);

				_animator = charIns.GetComponent<Animator> ();

				if (animate)
					PlayAnimationOnActiveCharacter ("USE_SPECIAL");

				if (_charVFX != null) {
					_charVFX.TurnON (charIns.GetComponent<PlayerAnimation> ().skinnedMesh);
				}
			}
		}

		/// <summary>
		/// Returns false when there is no Animator, so no sound plays. ChooseCoroutine then skips
		/// the camera move and its wait.
		/// </summary>
		bool PlayAnimationOnActiveCharacter(string animTrigger)
		{
			if (_animator != null) {
				_animator.SetTrigger (animTrigger);
				VSound.Instance.PlaySelectCharacterSound (_activeFigureUID);

				return true;
			}

			return false;
		}

		void SetActiveFigureUI()
		{
			innateFieldView.Init (_activeFigureUID);

			if(_modifiersContainer != null)
				_modifiersContainer.InitModifiers (_charInfoDict[_activeFigureUID], null, -1, false);
		}

		public static GameObject GetPrefab()
		{			
			return VAssets.Instance.GetTutorialPrefab ("ChooseFigurePanel");
		}

		/// <summary>
		/// Only a response carrying the collection parameter commits the active character and moves
		/// the tutorial on; an error hides the loader and shows the error panel, whose button
		/// restarts into the choice again, as the choice UI has already left.
		/// </summary>
		private void OnChooseCharacterCallback(OperationResponse response, bool error)
		{
			if (error) {
				loaderLogo.Hide ();
				VUI.Instance.ShowErrorPanel (VLocale.Instance.Text (TypeDefs.Utils.Battle.LocaleConst.SID_DISCONNECTED_ERROR), VLocale.Instance.Text (TypeDefs.Utils.Battle.LocaleConst.SID_RECONNECT), NordeRen.Instance.Restart);
				return;
			}

			// Photon keys response parameters by byte, so the enum code is cast to match.
			byte charactersKey = (byte)TypeDefs.Codes.ResponseParameterCode.CharactersCollection;

			// A response lacking this key leaves the profile, collection and tutorial step
			// unchanged.
			if (response.Parameters.ContainsKey (charactersKey)) {
				NordeRen.Instance.User.Profile.ActiveCharID = this._activeFigureUID;

				var serializedData = (byte[])response.Parameters[charactersKey];
				var collection = Serializable<CharactersCollection>.FromByteArray(serializedData);

				NordeRen.Instance.User.UpdateMyCollection (collection);

				TutorialManager.Instance.GetStep (1);
			}
		}

		/// <summary>
		/// Inits the character icons.
		/// </summary>
		/// <param name="uids">Uids.</param>
		private void InitCharacterIcons(List<string> uids)
		{
			for (int i = 0; i < uids.Count; ++i) {
				// The UID must exist in _charInfoDict; a missing key throws and stops building
				// later icons.
				CharInfo charInfo = _charInfoDict [uids [i]];

				GameObject cIconGo = Instantiate (charIconPrefab,AllCharsIconsParent, false) as GameObject;

				CollectionIcon charIcon = cIconGo.GetComponent<CollectionIcon> ();

				if (charIcon != null) {
					charIcon.Init (charInfo.uid, null, CollectionElementState.CAN_CHOOSE, null, 
						(CollectionIcon cIcon) => {
							OnCharIconClick(charInfo.uid, cIcon);
						});

					// Only the first icon that has a CollectionIcon is highlighted, matching the
					// figure Init shows from uids[0].
					if (_currentActiveCharIcon == null) {
						_currentActiveCharIcon = charIcon;
						_currentActiveCharIcon.MakeSelectedColor (true);
					}
				} else {
					GameLogger.Log ("CollectionIcon doesn't exist!", GameLogger.LogLevel.ERROR);
				}
			}
		}

		/// <summary>
		/// Instantiates the point at choosing character UI
		/// </summary>
		private void SetPointer()
		{
			GameObject tgo = VAssets.Instance.GetTutorialPrefab ("Pointer");

			if (tgo == null)
				return;

			//turn the parent of the pointer on
			pointerParent.gameObject.SetActive(true);

			GameObject pointerPrefabIns = Instantiate (tgo, pointerParent, false) as GameObject;

			pointerPrefabIns.GetComponent<Animator> ().SetTrigger ("ChooseChar");

			_isPointerShown = true;
		}
		#endregion Private methods

		#region IEnumerators
		/// <summary>
		/// "ANIMAYA" plays DODGE and every other UID plays WIN. If the animation ran, the camera
		/// move and a 3 s wait finish before the loader appears and the request is sent. The reply
		/// lands in OnChooseCharacterCallback.
		/// </summary>
		IEnumerator ChooseCoroutine()
		{
			//choose animation according to char UID
			string animKey = "WIN";
			if (!string.IsNullOrEmpty (_activeFigureUID)) {
				switch (_activeFigureUID) {
				case "ANIMAYA":
					animKey = "DODGE";
					break;
				}
			}

			GameObject camGO = GameObject.FindGameObjectWithTag("MainCamera");

			if (PlayAnimationOnActiveCharacter(animKey)) {
				if (camGO != null) {
					camGO.transform.DOLocalMove (cameraEndPosition, CAM_SHIFT_DURATION);
				}

				yield return new WaitForSeconds (CAM_SHIFT_DURATION);
			}

			loaderLogo.Show ();

			VServer.Instance.OPS.SendChooseCharacterResponse (_activeFigureUID, OnChooseCharacterCallback);

			TutorialManager.Instance.SendAnalytics (2);

			yield return null;
		}
		#endregion IEnumerators
	}
}
