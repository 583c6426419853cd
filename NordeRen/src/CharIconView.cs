/*
 * Runs one party or opponent slot in a matchmaking screen, showing whether it is empty, waiting on
 * an invite, or holds a member who is in the party or ready. The public Init sets the team side
 * and mirrors the layout, then hands off to a private Init that records the user, status and
 * colours and picks a visual state. After that, Change applies server status updates, the add and
 * remove buttons drive invites and kicks, and StartLoading and ResetLoading lock and unlock the
 * slot around match start. Each ChangeStateTo* method sets every button, loader and label for its
 * state, so switching state never leaves stale widgets showing.
 */
namespace NordeRen
{
  using DG.Tweening;
  using TypeDefs.General;
  using TypeDefs.General.Matchmaking;
  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.UI;
  using Status = TypeDefs.General.Matchmaking.PartyPlayerInfo.Status;

  public class CharIconView : MonoBehaviour
  {
    public Transform inner, inner2;
    public Image avatarImage;
    public RectTransform avatarMaskTransform;
    public GameObject levelContainer;
    public Text levelLabel;
    public Loader loader;
    public GameObject nameContainer;
    public Text nameLabel;

    public Button addFriendButton;
    public GameObject waitingLabel;
    public GameObject addFriendLabel;
    public Button closeButton;
    public long UserID { get; private set; }
    public bool IsPlayerTeam { get; private set; }

    public Image bcgrImage;
    public Image frameImage;
    public float bcgrAlpha;
    /// <summary>
    /// A slot counts as empty until someone has actually joined it, so a pending invite still
    /// counts as empty.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        return CurrentState == PartyPlayerInfo.Status.NONE || CurrentState == PartyPlayerInfo.Status.INVITED;
      }
    }

    public TypeDefs.General.Matchmaking.PartyPlayerInfo.Status CurrentState { get; private set; } = PartyPlayerInfo.Status.NONE;

    public Color allyColor;
    public Color allyNickPanelColor;
    public Color enemyColor;
    public Color enemyNickPanelColor;

    /// <summary>
    /// Called after every change of UserID through MakeWaitForUser or RemoveUser, so the owner can
    /// react to slot changes.
    /// </summary>
    private UnityAction _uidChangedCallback;
    /// <summary>
    /// Set while the match is starting; it keeps the close button hidden even if a member's status
    /// changes during that time.
    /// </summary>
    private bool _isFinalLoading;

    /// <summary>
    /// Drops the one-shot friend-list handler so a disabled icon does not open the invite panel
    /// when a pending request completes.
    /// </summary>
    private void OnDisable()
    {
      if (SocialManager.Exist)
      {
        SocialManager.Instance.getFriendListServEvent -= OnGetFriendListServ;
      }
    }

    /// <summary>
    /// Opponent icons are mirrored: inner is flipped vertically and inner2 horizontally. Labels and
    /// the avatar are flipped back so text and faces still read the right way.
    /// </summary>
    public void Init(bool isPlayerTeam, int charLevel, string charUID, long userID, string userName, UnityAction uidChangedCallback, PartyPlayerInfo.Status playerStatus)
    {
      _uidChangedCallback = uidChangedCallback;

      if (!isPlayerTeam)
      {
        inner.localScale = new Vector3(1, -1, 1);
        inner2.localScale = new Vector3(-1, 1, 1);
        levelLabel.transform.localScale = new Vector3(-1, 1, 1);
        nameLabel.transform.localScale = new Vector3(-1, 1, 1);
        nameLabel.alignment = TextAnchor.MiddleRight;
        avatarMaskTransform.localScale = new Vector3(1, -1, 1);
        avatarImage.transform.localScale = new Vector3(1, -1, 1);
      }

      // In challenge combat, any player other than the local user is drawn in enemy colours, even
      // if the caller put them on the player team.
      if (NordeRen.Instance.MM.ArenaProps != null)
      {
        if (NordeRen.Instance.MM.ArenaProps.combatType == TypeDefs.Combat.ArenaProperties.CombatType.CChallenge)
        {
          if (isPlayerTeam)
          {
            if (NordeRen.Instance.User.Profile.ID != userID)
            {
              isPlayerTeam = false;
            }
          }
        }
      }

      Init(userID, isPlayerTeam, userName, charLevel, charUID, playerStatus);

      closeButton.onClick.AddListener(OnRemoveButtonClick);
      addFriendButton.onClick.AddListener(OnAddFriendClick);
    }

    /// <summary>
    /// INVITED updates are ignored, so a server echo cannot undo the local waiting state. Joining
    /// from INVITED or NONE rebuilds the slot and slides the avatar in. Reaching READY from
    /// IN_PARTY or NONE only refreshes the labels and avatar, with no animation. Any other
    /// transition records the new status and leaves the visuals alone.
    /// </summary>
    public void Change(PartyPlayerInfo people)
    {
      if (people.status == PartyPlayerInfo.Status.INVITED)
      {
        return;
      }

      PartyPlayerInfo.Status prevState = CurrentState;
      CurrentState = people.status;

      bool changeToInParty = prevState == PartyPlayerInfo.Status.INVITED && (CurrentState == PartyPlayerInfo.Status.IN_PARTY || CurrentState == PartyPlayerInfo.Status.READY);
      bool changeFromEmptyToInParty = prevState == PartyPlayerInfo.Status.NONE && CurrentState == PartyPlayerInfo.Status.IN_PARTY;

      if (changeToInParty || changeFromEmptyToInParty)
      {
        Init(people.pInfo.userID, IsPlayerTeam, people.pInfo.name, people.pInfo.character.Level, people.pInfo.character.UID, CurrentState);
        ShowAvatar();
      }
      else
      {
        bool changeToReady = prevState == PartyPlayerInfo.Status.IN_PARTY && CurrentState == PartyPlayerInfo.Status.READY;
        bool changeEmptyToReady = prevState == PartyPlayerInfo.Status.NONE && CurrentState == PartyPlayerInfo.Status.READY;

        if (changeToReady || changeEmptyToReady)
        {
          // This path does not call Init, so UserID and the team colours keep their current
          // values.
          ChangeStateToInPartyOrReady(people.pInfo.name, people.pInfo.character.Level, people.pInfo.character.UID);
        }
      }
    }

    /// <summary>
    /// Undoes StartLoading for occupied ally slots. The leader gets the close button back on other
    /// members' slots, and the loader and waiting label are hidden.
    /// </summary>
    public void ResetLoading()
    {
      if (IsPlayerTeam && UserID != -1)
      {
        bool isPlayerInIcon = UserID == NordeRen.Instance.User.Profile.ID;

        _isFinalLoading = false;
        closeButton.gameObject.SetActive(NordeRen.Instance.MM.IsPartyLeader && !isPlayerInIcon);

        loader.gameObject.SetActive(false);
        waitingLabel.SetActive(false);
      }
    }

    /// <summary>
    /// Locks the slot for match start. An empty slot is marked INVITED and shows the spinner, so an
    /// unfilled place reads as pending rather than open.
    /// </summary>
    public void StartLoading()
    {
      _isFinalLoading = true;
      closeButton.gameObject.SetActive(false);
      addFriendButton.gameObject.SetActive(false);
      addFriendLabel.SetActive(false);

      if (CurrentState == Status.NONE)
      {
        CurrentState = Status.INVITED;
        loader.gameObject.SetActive(true);
        loader.EnableLoader();
      }
    }

    public void MakeWaitForUser(long userID)
    {
      UserID = userID;
      CurrentState = Status.INVITED;
      ChangeStateToInvited();

      if (_uidChangedCallback != null)
      {
        _uidChangedCallback();
      }
    }

    /// <summary>
    /// A UserID of -1 marks the slot as holding no user. ChangeStateToNone checks for this value
    /// before it shows the close button.
    /// </summary>
    public void RemoveUser()
    {
      UserID = -1;
      _isFinalLoading = false;
      CurrentState = Status.NONE;
      ChangeStateToNone();

      if (_uidChangedCallback != null)
      {
        _uidChangedCallback();
      }
    }

    /// <summary>
    /// Moves the mask left by its own width, then tweens it back to x = 0 over 0.5 s. For example,
    /// a 120-wide mask starts at -120 and slides in after delayBeforeSec.
    /// </summary>
    public void ShowAvatar(float delayBeforeSec = 0f)
    {
      avatarMaskTransform.anchoredPosition = new Vector2(-avatarMaskTransform.sizeDelta.x, 0);
      avatarMaskTransform.DOAnchorPosX(0f, 0.5f).SetDelay(delayBeforeSec);
    }

    /// <summary>
    /// Uses the same off-screen offset that ShowAvatar starts from, so a later ShowAvatar slides in
    /// from this position.
    /// </summary>
    public void HideAvatar()
    {
      avatarMaskTransform.anchoredPosition = new Vector2(-avatarMaskTransform.sizeDelta.x, 0);
    }

    public void HideCloseButton()
    {
      closeButton.gameObject.SetActive(false);
    }

    private void Init(
      long userID,
      bool isPlayerTeam,
      string name,
      int level,
      string charUID,
      PartyPlayerInfo.Status playerStatus)
    {
      UserID = userID;
      IsPlayerTeam = isPlayerTeam;
      CurrentState = playerStatus;

      // The background is tinted here. The ChangeStateTo* methods later change only its alpha, so
      // the tint set here stays.
      bcgrImage.color = IsPlayerTeam ? allyColor : enemyColor;

      if (CurrentState == Status.NONE)
      {
        ChangeStateToNone();
      }
      else
      {
        if (CurrentState == Status.READY || CurrentState == Status.IN_PARTY)
        {
          ChangeStateToInPartyOrReady(name, level, charUID);
        }
      }

      if (IsPlayerTeam)
      {
        frameImage.color = allyColor;
        nameContainer.GetComponent<Image>().color = allyNickPanelColor;
        levelContainer.GetComponent<Image>().color = allyNickPanelColor;
      }
      else
      {
        frameImage.color = enemyColor;
        nameContainer.GetComponent<Image>().color = enemyNickPanelColor;
        levelContainer.GetComponent<Image>().color = enemyNickPanelColor;
      }
    }

    private void OnGetFriendListServ(UserInfoCollection friendCollection)
    {
      SocialManager.Instance.getFriendListServEvent -= OnGetFriendListServ;
      VUI.Instance.ShowAddPeopleToMatchPanel(
          friendCollection, OnAddPeopleToMatchPanelInvited, OnAddPeopleToMatchPanelClosed);
    }

    private void ChangeStateToNone()
    {
      // The close button appears only when the slot still holds a user id other than -1, is on the
      // player team, and is not the local player.
      bool isPlayerInIcon = UserID == NordeRen.Instance.User.Profile.ID;

      closeButton.gameObject.SetActive(UserID != -1 && IsPlayerTeam && !isPlayerInIcon);

      loader.gameObject.SetActive(false);
      waitingLabel.SetActive(false);
      avatarImage.gameObject.SetActive(false);
      addFriendButton.gameObject.SetActive(false);
      addFriendLabel.SetActive(false);

      nameContainer.SetActive(true);
      levelContainer.SetActive(true);
      levelLabel.text = string.Empty;

      // Keeps the team tint but sets the transparency to bcgrAlpha.
      bcgrImage.color = new Color(bcgrImage.color.r, bcgrImage.color.g, bcgrImage.color.b, bcgrAlpha);

      if (IsPlayerTeam)
      {
        if (NordeRen.Instance.MM != null)
        {
          // Only the party leader can fill an empty ally slot, and never through their own icon.
          if (NordeRen.Instance.MM.IsPartyLeader && !isPlayerInIcon)
          {
            addFriendButton.gameObject.SetActive(true);
            addFriendLabel.SetActive(true);
          }
        }

        nameLabel.text = VLocale.Instance.Text("SID_SRCH_ALLYNAME");
      }
      else
      {
        nameLabel.text = VLocale.Instance.Text("SID_SRCH_ENEMYNAME");
      }
    }

    private void ChangeStateToInvited()
    {
      bool isPlayerInIcon = UserID == NordeRen.Instance.User.Profile.ID;

      closeButton.gameObject.SetActive(IsPlayerTeam && !isPlayerInIcon && NordeRen.Instance.MM.IsPartyLeader);
      loader.gameObject.SetActive(true);
      loader.EnableLoader();
      waitingLabel.SetActive(IsPlayerTeam && NordeRen.Instance.MM.IsPartyLeader);
      avatarImage.gameObject.SetActive(false);
      addFriendButton.gameObject.SetActive(false);
      addFriendLabel.SetActive(false);
      nameContainer.SetActive(true);
      nameLabel.text = string.Empty;
    }

    /// <summary>
    /// In ArenaBrawl the shown level comes from the brawl config instead of the character. In
    /// ArenaBrawl with combat type C1st, the avatar is the "RANDOM" one instead of the character's.
    /// </summary>
    private void ChangeStateToInPartyOrReady(string name, int level, string charUID)
    {
      bool isPlayerInIcon = UserID == NordeRen.Instance.User.Profile.ID;

      levelContainer.SetActive(true);

      var combatProps = NordeRen.Instance.MM.ArenaProps;
      bool isFakeCharacter = false;
      if (combatProps != null)
      {
        if (combatProps.combatSubType == TypeDefs.Combat.ArenaProperties.CombatSubType.ArenaBrawl)
        {
          isFakeCharacter = combatProps.combatType == TypeDefs.Combat.ArenaProperties.CombatType.C1st;
          level = VConfigs.Instance.GetChallengesData().brawlInfo.charLvl;
        }
      }

      // A negative level is shown as "?". For example, -1 gives "?" and 7 gives "7".
      if (level < 0)
      {
        levelLabel.text = "?";
      }
      else
      {
        levelLabel.text = level.ToString();
      }

      closeButton.gameObject.SetActive(IsPlayerTeam && !isPlayerInIcon && NordeRen.Instance.MM.IsPartyLeader && !_isFinalLoading);
      loader.gameObject.SetActive(false);
      // The leader sees "waiting" on ally slots until that member reaches READY.
      waitingLabel.SetActive(IsPlayerTeam && NordeRen.Instance.MM.IsPartyLeader && CurrentState != Status.READY);
      addFriendButton.gameObject.SetActive(false);
      addFriendLabel.SetActive(false);

      avatarImage.gameObject.SetActive(true);
      avatarImage.sprite = VAssets.Instance.GetAvatarForCharacter(isFakeCharacter ? "RANDOM" : charUID);

      nameContainer.SetActive(true);
      nameLabel.text = name;

      bcgrImage.color = new Color(bcgrImage.color.r, bcgrImage.color.g, bcgrImage.color.b, bcgrAlpha);
    }

    /// <summary>
    /// A successful invite puts the slot into waiting for that user. A failed invite returns it to
    /// empty.
    /// </summary>
    private void OnAddPeopleToMatchPanelInvited(long useerID, bool isSuccess)
    {
      if (isSuccess)
      {
        MakeWaitForUser(useerID);
      }
      else
      {
        RemoveUser();
      }
    }

    private void OnAddPeopleToMatchPanelClosed()
    {
      RemoveUser();
    }

    /// <summary>
    /// Asks the matchmaker to kick UserID first, because RemoveUser then resets UserID to -1.
    /// </summary>
    private void OnRemoveButtonClick()
    {
      CurrentState = Status.NONE;
      NordeRen.Instance.MM.KickFriendFromParty(UserID);
      RemoveUser();
    }

    /// <summary>
    /// Shows the waiting visuals at once, then subscribes before asking for the friend list so the
    /// reply is not missed. OnGetFriendListServ removes the subscription again.
    /// </summary>
    private void OnAddFriendClick()
    {
      CurrentState = Status.INVITED;
      ChangeStateToInvited();
      SocialManager.Instance.getFriendListServEvent += OnGetFriendListServ;
      SocialManager.Instance.GetFriendListServ();
    }
  }
}
