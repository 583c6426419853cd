/*
 * Fills one clan row with its badge, name, member count against the level's member cap, clan XP
 * and a colored type label. The row's button opens that clan's info panel. Both public Init
 * overloads and the public UpdateView funnel into the private UpdateView, and the ranked overload
 * also shows the clan's position. ClanUID, set by Init, is what the button opens and what
 * ClansPage matches when it refreshes an edited clan's row.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Clan view component.
    /// </summary>
    public class ClanView : MonoBehaviour
    {
        public Text placeLabel;
        public ClanIcon clanIcon;
        public Text clanNameLabel;
        public Text clanTypeLabel;
        public Text clanMembersLabel;
        public ResourceContainer clanXpView;
        public Button button;

        public Color openColor;
        public Color closedColor;
        public Color byRequestColor;

        [SuppressMessage("ReSharper", "PossibleLossOfFraction")]
        public void Init(TypeDefs.Clans.ClanData.ClanTop clanTop)
        {
            // The row is filled from the clan data first, then the place label is shown; position
            // 7 gives "7.".
            Init(clanTop.data);
            placeLabel.gameObject.SetActive(true);
            placeLabel.text = $"{clanTop.position}.";
        }

        public long ClanUID { get; set; }

        public void Init(TypeDefs.Clans.ClanData.ShortClanInfo shortClanInfo)
        {
            ClanUID = shortClanInfo.uid;

            UpdateView(shortClanInfo.icon, shortClanInfo.name, shortClanInfo.members,
                shortClanInfo.level, shortClanInfo.clanXP, shortClanInfo.type);
            
            // The handler reads ClanUID when clicked, so it follows the latest Init.
            button.onClick.AddListener(OnButtonClick);
        }

        public void UpdateView(TypeDefs.Clans.ClanData.ClanData clanData)
        {
            var baseData = clanData.baseData;
            UpdateView(baseData.icon, baseData.name, clanData.members.MemberAmount, baseData.level, baseData.clanXP, baseData.type);
        }

        private void UpdateView(TypeDefs.Utils.StringPair icon, string name, int memberAmount,
            int level, TypeDefs.Resources.Resource clanXP, TypeDefs.Clans.InfoSettings.ClansGeneralInfo.ClanType type)
        {
            // The icon pair's first string is the badge background and its second the foreground.
            clanIcon.SetBack(AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon(icon.first, true));
            clanIcon.SetFront(AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon(icon.second, false));

            clanNameLabel.text = name;
            // Shows members against the cap from the clan level config, e.g. "12/30"; a missing
            // config entry gives a cap of 0.
            clanMembersLabel.text = memberAmount + "/" + (AMonoSingleton<VConfigs>.Instance.GetClanInfo(level)?.maxMembers ?? 0);
            clanXpView.Init(clanXP, false, true, false);

            clanTypeLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_CLANTYPE_" + type);
            // Clan types not listed keep the label's previous color.
            switch (type)
            {
                case TypeDefs.Clans.InfoSettings.ClansGeneralInfo.ClanType.OPEN:
                    clanTypeLabel.color = openColor;
                    break;
                case TypeDefs.Clans.InfoSettings.ClansGeneralInfo.ClanType.CLOSED:
                    clanTypeLabel.color = closedColor;
                    break;
                case TypeDefs.Clans.InfoSettings.ClansGeneralInfo.ClanType.BY_REQUEST:
                    clanTypeLabel.color = byRequestColor;
                    break;
            }
        }

        /// <summary>
        /// Open more info (clan info page) view of this clan.
        /// </summary>
        private void OnButtonClick() => AMonoSingleton<VUI>.Instance.ShowClanInfoPanel(ClanUID);
    }
}
