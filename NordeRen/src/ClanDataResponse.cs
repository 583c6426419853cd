/*
 * Bundles the clan data, chat, member info and tower data into one object.
 */
namespace NordeRen
{
    public class ClanDataResponse
    {
        public TypeDefs.Clans.ClanData.ClanData clanData;
        public TypeDefs.Clans.Chat.ClanChat clanChat;
        public TypeDefs.Clans.ClanData.ClanUserInfoCollection clanUserInfoCollection;
        public TypeDefs.Clans.ClanTowerData clanTowerData;

        /// <summary>
        /// Stores each argument as given, without null checks, so any field can be null.
        /// </summary>
        public ClanDataResponse(
            TypeDefs.Clans.ClanData.ClanData clanData,
            TypeDefs.Clans.Chat.ClanChat clanChat,
            TypeDefs.Clans.ClanData.ClanUserInfoCollection clanUserInfoCollection,
            TypeDefs.Clans.ClanTowerData clanTowerData)
        {
            this.clanData = clanData;
            this.clanChat = clanChat;
            this.clanUserInfoCollection = clanUserInfoCollection;
            this.clanTowerData = clanTowerData;
        }
    }
}
