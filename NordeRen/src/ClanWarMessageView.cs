/*
 * Writes one clan war battle result into clan chat: who attacked, whether the attack took or
 * failed to take a point, and which point. The text color shows which side's member attacked, and
 * the icon color shows win or loss. UpdateView leaves the message unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ClanWarMessageView : MonoBehaviour, IClanMessage
    {
        public Image iconImage;
        public Text textLabel;

        public Color enemyColor;
        public Color ourColor;

        public Color winColor;
        public Color loseColor;

        public void Init(TypeDefs.Clans.Chat.ClanWarMsg clanWarMsg)
        {
            textLabel.text = clanWarMsg.userName + "#" + clanWarMsg.userID + " ";
            var playerClanUID = AMonoSingleton<NordeRen>.Instance.Clan.ClanData.baseData.uid;

            // When the defending clan is the player's own, the attacker came from the enemy clan,
            // so the text gets the enemy color.
            if (clanWarMsg.defClanUID == playerClanUID)
                textLabel.color = enemyColor;
            else
                textLabel.color = ourColor;

            switch (clanWarMsg.type)
            {
                // Only wins and losses add a phrase and set the icon color; any other type leaves
                // just the name and the point.
                case TypeDefs.Clans.Chat.ClanWarMsg.Type.ATT_WIN:
                    iconImage.color = winColor;
                    if (clanWarMsg.defClanUID == playerClanUID)
                        textLabel.text += AMonoSingleton<VLocale>.Instance.Text("SID_DEFEATS_OUR_POINT");
                    else
                        textLabel.text += AMonoSingleton<VLocale>.Instance.Text("SID_DEFEATS_OPPONENT_POINT");
                    break;
                case TypeDefs.Clans.Chat.ClanWarMsg.Type.ATT_LOSE:
                    iconImage.color = loseColor;
                    if (clanWarMsg.defClanUID == playerClanUID)
                        textLabel.text += AMonoSingleton<VLocale>.Instance.Text("SID_FAIL_TO_CAPTURE_OUR_POINT");
                    else
                        textLabel.text += AMonoSingleton<VLocale>.Instance.Text("SID_FAIL_TO_CAPTURE_OPPONENT_POINT");
                    break;
            }

            textLabel.text += " " + (clanWarMsg.line + 1) + (char)('A' + clanWarMsg.slot);
        }

        public void UpdateView(TypeDefs.Clans.Chat.ClanMsgA clanMsgA)
        {
            // do nothing
        }
    }
}
