/*
 * Renders one chat bubble for either a clan text message or a league message, mirroring its layout
 * and picking its color by whether the local player wrote it. Both Init overloads fill the same
 * labels, store the author ID for the profile button and record the creation time through
 * SetTimeAgo. SetTimeAgo turns that time into a relative string via CreateTimeDateString.
 * UpdateTimeAgo or UpdateView can rerun it later, so the age text keeps up with the clock.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ClanMessage : MonoBehaviour, IClanMessage
    {
        public VerticalLayoutGroup verticalLayoutGroup;
        public Image bubbleImage;
        public Transform conent;
        public Button button;
        public ButtonAnimation buttonAnimation;
        public Text usernameLabel;
        public Text roleLabel;
        public Text textLabel;
        public Text timeLabel;

        public Color playerColor;
        public Color otherColor;

        /// <summary>
        /// Creation time kept so UpdateTimeAgo can recompute the age text without the original
        /// message.
        /// </summary>
        private DateTime _timeCreated;

        /// <summary>
        /// Author ID opened by the bubble's button; either Init overload sets it.
        /// </summary>
        private long _userID;

        /// <summary>
        /// Init view of a received clan text message.
        /// </summary>
        /// <param name="clanTextMessage">Message structure</param>
        public void Init(TypeDefs.Clans.Chat.ClanTextMessage clanTextMessage)
        {
            _userID = clanTextMessage.userID;

            var isPlayersMessage = clanTextMessage.userID == AMonoSingleton<NordeRen>.Instance.User.Profile.ID;
            if (!isPlayersMessage)
            {
                // Messages from others keep normal scale with the wider padding on the right. The
                // player's own bubble and content are flipped horizontally with x scale -1 and the
                // padding swapped, so they sit on the opposite side.
                verticalLayoutGroup.padding = new RectOffset(-15, 30, 0, 0);
                bubbleImage.transform.localScale = new Vector3(1, 1, 1);
                conent.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                verticalLayoutGroup.padding = new RectOffset(30, -15, 0, 0);
                bubbleImage.transform.localScale = new Vector3(-1, 1, 1);
                conent.localScale = new Vector3(-1, 1, 1);
            }

            // The animation receives the chosen scale, including a -1 mirror, as its starting
            // scale.
            buttonAnimation.SetStartScale(conent.localScale);

            usernameLabel.text = clanTextMessage.userName + " #" + clanTextMessage.userID;
            var clanMember = AMonoSingleton<NordeRen>.Instance.Clan.GetMember(clanTextMessage.userID);
            // The role label is filled only when the author is found in the player's clan, using a
            // key of SID_CLANROLE_ plus the role. Otherwise the label keeps whatever text it had
            // and the miss is logged.
            if (clanMember != null)
                roleLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_CLANROLE_" + clanMember.role);
            else
                GameLogger.Log("No clan member with userID = " + clanTextMessage.userID, GameLogger.LogLevel.VERBOSE);
            textLabel.text = clanTextMessage.msgText;

            SetTimeAgo(clanTextMessage.created);

            var mainColor = isPlayersMessage ? playerColor : otherColor;
            usernameLabel.color = mainColor;
            // Role, time and bubble take the main color's RGB but keep their own alpha, so their
            // set transparency survives the tinting.
            roleLabel.color = new Color(mainColor.r, mainColor.g, mainColor.b, roleLabel.color.a);
            timeLabel.color = new Color(mainColor.r, mainColor.g, mainColor.b, timeLabel.color.a);
            bubbleImage.color = new Color(mainColor.r, mainColor.g, mainColor.b, bubbleImage.color.a);

            button.onClick.AddListener(OnButtonClick);
        }

        public void Init(TypeDefs.League.LeagueMessage leagueMessage)
        {
            _userID = leagueMessage.userID;

            
            var isPlayersMessage = leagueMessage.userID == AMonoSingleton<NordeRen>.Instance.User.Profile.ID;
            if (!isPlayersMessage)
            {
                verticalLayoutGroup.padding = new RectOffset(-15, 30, 0, 0);
                bubbleImage.transform.localScale = new Vector3(1, 1, 1);
                conent.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                verticalLayoutGroup.padding = new RectOffset(30, -15, 0, 0);
                bubbleImage.transform.localScale = new Vector3(-1, 1, 1);
                conent.localScale = new Vector3(-1, 1, 1);
            }

            buttonAnimation.SetStartScale(conent.localScale);

            usernameLabel.text = leagueMessage.userName + " #" + leagueMessage.userID;
            // League messages carry no clan role, so the role label is hidden.
            roleLabel.gameObject.SetActive(false);

            textLabel.text = leagueMessage.text;
            
            SetTimeAgo(leagueMessage.time);

            var mainColor = isPlayersMessage ? playerColor : otherColor;
            usernameLabel.color = mainColor;
            roleLabel.color = new Color(mainColor.r, mainColor.g, mainColor.b, roleLabel.color.a);
            timeLabel.color = new Color(mainColor.r, mainColor.g, mainColor.b, timeLabel.color.a);
            bubbleImage.color = new Color(mainColor.r, mainColor.g, mainColor.b, bubbleImage.color.a);

            button.onClick.AddListener(OnButtonClick);
        }

        public void UpdateView(TypeDefs.Clans.Chat.ClanMsgA clanMessage)
        {
            // Only clan text messages refresh here, and only their age; league bubbles are not
            // updated through this path.
            if (clanMessage != null && clanMessage is TypeDefs.Clans.Chat.ClanTextMessage message)
            {
                SetTimeAgo(((TypeDefs.Clans.Chat.ClanMsgA) message).created);
            }
        }

        public void UpdateTimeAgo() => SetTimeAgo(_timeCreated);

        /// <summary>
        /// Open player's profile page.
        /// </summary>
        private void OnButtonClick()
        {
            AMonoSingleton<VUI>.Instance.ShowPlayerProfilePanel(_userID);
        }

        /// <summary>
        /// Set how long ago the message was created.
        /// </summary>
        /// <param name="time">Time of message.</param>
        private void SetTimeAgo(DateTime time)
        {
            _timeCreated = time;

            // The message time is converted to local time before it is subtracted from the local
            // clock. An age in the future, such as from clock differences, is clamped to zero so
            // the label never shows a negative age.
            TimeSpan diff = DateTime.Now - time.ToLocalTime();
            if (diff < TimeSpan.Zero)
                diff = TimeSpan.Zero;

            timeLabel.text = CreateTimeDateString(diff) + " " + AMonoSingleton<VLocale>.Instance.Text("SID_AGO");
        }

        private string CreateTimeDateString(TimeSpan time)
        {
            // base string for all languages.
            var s = new string[] { "d", "h", "m", "s" };
            // Unit letters switch to Cyrillic when the device language is Russian; every other
            // language uses the Latin letters.
            if (Application.systemLanguage == SystemLanguage.Russian)
                s = new string[] { "д", "ч", "м", "с" };

            // d2-d1 h2-h1 m2-m1 s2-s1
            var format = time.Days == 0 ? "{2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}" : "{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}";

            // Return format and member arguments.
            return string.Format(format, time.Days, s[0], time.Hours, s[1], time.Minutes, s[2], time.Seconds, s[3]);
        }
    }
}
