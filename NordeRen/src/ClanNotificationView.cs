/*
 * Shows one colored line in clan chat for a membership event such as a join, leave, kick or role
 * change. Init picks the color by event type and builds the text from the user name and a
 * localized phrase keyed by that type. UpdateView leaves the line as it is.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ClanNotificationView : MonoBehaviour, IClanMessage
    {
        public Text messageLabel;

        public Color newMemberColor;
        public Color leaveColor;
        public Color kickColor;
        public Color changeRoleColor;

        public void Init(TypeDefs.Clans.Chat.ClanNotification clanNotification)
        {
            Color color = UnityEngine.Color.white;

            var userID = clanNotification.subjectUserID;
            GameLogger.Log("User ID: " + userID, GameLogger.LogLevel.VERBOSE);
            
            // Types not listed here keep white.
            switch (clanNotification.type)
            {
                case TypeDefs.Clans.Chat.ClanNotification.Type.NEW_MEMBER:
                    color = newMemberColor;
                    break;
                case TypeDefs.Clans.Chat.ClanNotification.Type.LEAVE:
                    color = leaveColor;
                    break;
                case TypeDefs.Clans.Chat.ClanNotification.Type.KICK:
                    color = kickColor;
                    break;
                case TypeDefs.Clans.Chat.ClanNotification.Type.CHANGE_ROLE:
                    color = changeRoleColor;
                    break;
            }

            messageLabel.color = color;
            // The key is SID_CLANNOTIF_ plus the type name, for example SID_CLANNOTIF_KICK.
            messageLabel.text = clanNotification.userName + " " + AMonoSingleton<VLocale>.Instance.Text("SID_CLANNOTIF_" + clanNotification.type);
        }

        public void UpdateView(TypeDefs.Clans.Chat.ClanMsgA clanMsgA)
        {
            // do nothing
        }
    }
}
