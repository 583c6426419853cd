// Plain stand-in for the game's server (not a rebuild: no game rules): missions and their chest, achievements, news and user gifts, the Facebook link and profile migration.
using System;
using System.Collections.Generic;
using TypeDefs.Activities;
using TypeDefs.Activities.Achievs;
using TypeDefs.Character;
using TypeDefs.Clans.ClanData;
using TypeDefs.Codes;
using TypeDefs.Consumables;
using TypeDefs.General;
using TypeDefs.News;
using TypeDefs.Resources;
using TypeDefs.Utils;
using ChestType = TypeDefs.Consumables.ChestInfo.ChestType;

namespace GameServer
{
    public partial class World
    {
        public NewsCollection News = Seed.News();
        public UserGiftCollection Gifts = Seed.Gifts();
        /// <summary>Facebook account to the other profile already linked to it (a migration offers it).</summary>
        public readonly Dictionary<string, UserProfile> FacebookProfiles = Seed.FacebookProfiles();
    }

    public static partial class Seed
    {
        public const string MISSION_CHEST = "MISSION_CHEST";
        public const string FB_ACCOUNT = "fb-3001";
        public const long FB_PROFILE_ID = 3001;
        public const long CLAN_INVITE = 501;

        /// <summary>Four daily tasks holding their rewards: the first three done (enough for the chest), the last open.</summary>
        public static List<Task> Missions()
        {
            List<Task> list = new List<Task>();
            for (int i = 1; i <= 4; i++)
            {
                list.Add(new Task
                {
                    uid = "MISSION_" + i,
                    title = "SID_MISSION_" + i,
                    description = "SID_MISSION_" + i + "_DESC",
                    progress = new Resource(ResType.TASK, i < 4 ? 1 : 0, 1),
                    reward = new List<Resource> { new Resource(ResType.GOLD, 10 * i) },
                    done = i < 4,
                });
            }
            return list;
        }

        /// <summary>What the missions chest holds: a chest of the first type with some gold.</summary>
        public static ChestContent MissionChest()
        {
            return new ChestContent { type = ChestType.A, reward = GoldReward(10) };
        }

        /// <summary>One news entry with a reward, and one clan invite.</summary>
        public static NewsCollection News()
        {
            NewsCollection c = new NewsCollection();
            Reward reward = new Reward();
            reward.ress.Add(new Resource(ResType.GEMS, 5));
            c.newsCollection.Add(new News
            {
                ID = 1,
                title = "Welcome",
                shortDesc = "Welcome",
                description = "Welcome to the game.",
                startTime = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                endTime = new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                minLeague = LEAGUE,
                maxLeague = LEAGUE,
                reward = reward,
                isNew = true,
            });
            c.clanInvites.Add(new ClanData { baseData = new ClanBaseData { uid = CLAN_INVITE, name = "Wolves", icon = new StringPair("clan_icon_1", "clan_icon_1"), level = 1 } });
            return c;
        }

        public static UserGiftCollection Gifts()
        {
            return new UserGiftCollection(new List<UserGift> { new UserGift { ID = 1, title = "Gift", message = "A gift.", reward = GoldReward(50), type = UserGift.Type.ADMIN } });
        }

        /// <summary>A second profile already linked to the Facebook account FB_ACCOUNT.</summary>
        public static Dictionary<string, UserProfile> FacebookProfiles()
        {
            UserProfile other = Profile();
            other.ID = FB_PROFILE_ID;
            other.Name = "Legend";
            other.FacebookID = FB_ACCOUNT;
            return new Dictionary<string, UserProfile> { { FB_ACCOUNT, other } };
        }
    }

    public partial class StandInServer
    {
        partial void AddMissionHandlers()
        {
            Handlers[OperationCode.GetMissionReward] = GetMissionReward;
            Handlers[OperationCode.GetAchievementReward] = GetAchievementReward;
            Handlers[OperationCode.GetUserAchievements] = GetUserAchievements;
            Handlers[OperationCode.GetAllNews] = request => new Dictionary<byte, object> { { (byte)ParameterCode.NEWS_COLLECTION, World.News.ToByteArray() } };
            Handlers[OperationCode.ReadNews] = ReadNews;
            Handlers[OperationCode.ClaimNews] = ClaimNews;
            Handlers[OperationCode.GetAllUserGifts] = request => new Dictionary<byte, object> { { (byte)ParameterCode.USER_GIFT_COLLECTION, World.Gifts.ToByteArray() } };
            Handlers[OperationCode.ClaimUserGift] = ClaimUserGift;
            Handlers[OperationCode.SetFacebookID] = SetFacebookID;
            Handlers[OperationCode.MigrateProfile] = MigrateProfile;
            Handlers[OperationCode.GetPlayerInfo] = GetPlayerInfo;
        }

        /// <summary>Marks a world mission done and sends its TASK_COMPLETED event (as after a combat).</summary>
        public void CompleteMission(string taskUID)
        {
            Task task = World.Profile.ActiveMissions.Find(t => t.uid == taskUID);
            task.SetProgress(task.progress.maxCount);
            PushEvent(EventCode.MissionProgressUpdate, new Dictionary<byte, object> { { 14, task.ToByteArray() } });
        }

        /// <summary>A task's reward (the task is removed, the chest counter grows), or the missions chest.</summary>
        Dictionary<byte, object> GetMissionReward(Dictionary<byte, object> request)
        {
            string uid = (string)request[(byte)ParameterCode.SKIN_ID];
            UserProfile profile = World.Profile;
            int tillChest = Seed.GeneralSettings().missionsTillChest;
            if (uid == Seed.MISSION_CHEST)
            {
                if (profile.Stats.missionsChestCounter < tillChest)
                {
                    return Error("The missions chest is not reached yet.");
                }
                profile.Stats.missionsChestCounter -= tillChest;
                ChestContent chest = Seed.MissionChest();
                profile.Inventory.AddRess(chest.reward.ress);
                return new Dictionary<byte, object> { { 15, new ChestContentCollection(new List<ChestContent> { chest }).ToByteArray() } };
            }

            Task task = profile.ActiveMissions.Find(t => t.uid == uid);
            if (task == null)
            {
                return Error("Unknown task: " + uid);
            }
            profile.ActiveMissions.Remove(task);
            profile.Stats.missionsChestCounter += 1;
            ResourceList reward = new ResourceList { ress = task.reward ?? new List<Resource>() };
            profile.Inventory.AddRess(reward.ress);
            return new Dictionary<byte, object> { { (byte)ParameterCode.RESOURCE_LIST, reward.ToByteArray() } };
        }

        /// <summary>The reward of the achievement's level; the achievement comes back with that level consumed.</summary>
        Dictionary<byte, object> GetAchievementReward(Dictionary<byte, object> request)
        {
            Achievement achievement = World.Achievements.Get((string)request[(byte)ParameterCode.SKIN_ID]);
            if (achievement == null)
            {
                return Error("Unknown achievement.");
            }
            achievement.consumedReward = achievement.level;
            ResourceList reward = new ResourceList { ress = achievement.reward };
            World.Profile.Inventory.AddRess(reward.ress);
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.RESOURCE_LIST, reward.ToByteArray() },
                { (byte)ParameterCode.TASK, achievement.ToByteArray() },
            };
        }

        /// <summary>A player's achievements as type and collected level (none known for other players).</summary>
        Dictionary<byte, object> GetUserAchievements(Dictionary<byte, object> request)
        {
            StringINTPair.StringINTPairCollection pairs = new StringINTPair.StringINTPairCollection();
            if (Convert.ToInt64(request[(byte)ParameterCode.USER_ID]) == World.Profile.ID)
            {
                foreach (Achievement achievement in World.Achievements.achievs.Values)
                {
                    pairs.collection.Add(new StringINTPair(achievement.type, achievement.consumedReward));
                }
            }
            return new Dictionary<byte, object> { { 51, pairs.ToByteArray() } };
        }

        Dictionary<byte, object> ReadNews(Dictionary<byte, object> request)
        {
            News news = FindNews(request);
            if (news != null)
            {
                news.isNew = false;
            }
            return null;
        }

        /// <summary>The news entry's reward, once.</summary>
        Dictionary<byte, object> ClaimNews(Dictionary<byte, object> request)
        {
            News news = FindNews(request);
            if (news == null || news.reward == null)
            {
                return Error("No reward in this news.");
            }
            Reward reward = news.reward;
            news.reward = null;
            return RewardReply(reward);
        }

        /// <summary>The gift's reward; the gift is gone.</summary>
        Dictionary<byte, object> ClaimUserGift(Dictionary<byte, object> request)
        {
            long id = Convert.ToInt64(request[(byte)ParameterCode.USER_GIFT_ID]);
            UserGift gift = World.Gifts.collection.Find(g => g.ID == id);
            if (gift == null)
            {
                return Error("Unknown gift.");
            }
            World.Gifts.collection.Remove(gift);
            return RewardReply(gift.reward);
        }

        News FindNews(Dictionary<byte, object> request)
        {
            long id = Convert.ToInt64(request[(byte)ParameterCode.NEWS_ID]);
            return World.News.newsCollection.Find(n => n.ID == id);
        }

        Dictionary<byte, object> RewardReply(Reward reward)
        {
            World.Profile.Inventory.AddRess(reward.ress);
            return new Dictionary<byte, object> { { (byte)ParameterCode.REWARD, reward.ToByteArray() } };
        }

        /// <summary>
        /// The Facebook link: both profiles when another one is linked to the account (the client offers a
        /// migration), otherwise the account is linked to the player with the connect reward.
        /// </summary>
        Dictionary<byte, object> SetFacebookID(Dictionary<byte, object> request)
        {
            string account = (string)request[(byte)ParameterCode.FB_USER_ID];
            UserProfile other;
            if (World.FacebookProfiles.TryGetValue(account, out other) && other.ID != World.Profile.ID)
            {
                MigrateInfo info = new MigrateInfo();
                info.profiles.Add(new MigrateUserInfo(World.Profile, new List<Character>(World.Characters.Values)));
                info.profiles.Add(new MigrateUserInfo(other, new List<Character>(Seed.Characters(other.ID).Values)));
                return new Dictionary<byte, object> { { (byte)ParameterCode.MIGRATION_INFO, info.ToByteArray() } };
            }
            World.Profile.FacebookID = account;
            Resource reward = Seed.GeneralSettings().facebookConnectReward;
            World.Profile.Inventory.AddRes(new Resource(reward));
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.RESULT, true },
                { (byte)ParameterCode.MESSAGE, reward.ToByteArray() },
            };
        }

        /// <summary>The kept profile becomes the world's player, linked to the account; the other is dropped.</summary>
        Dictionary<byte, object> MigrateProfile(Dictionary<byte, object> request)
        {
            long kept = Convert.ToInt64(request[(byte)ParameterCode.USER_ID]);
            string account = (string)request[(byte)ParameterCode.FB_USER_ID];
            UserProfile other;
            if (World.FacebookProfiles.TryGetValue(account, out other) && other.ID == kept)
            {
                World.Profile = other;
                World.Characters = Seed.Characters(kept);
            }
            World.FacebookProfiles.Remove(account);
            World.Profile.FacebookID = account;
            return new Dictionary<byte, object> { { (byte)ParameterCode.USER_ID, World.Profile.ID } };
        }

        /// <summary>
        /// The profile summary of the player or of a known other player (stats, characters and clan from the
        /// world); nothing for anyone else.
        /// </summary>
        Dictionary<byte, object> GetPlayerInfo(Dictionary<byte, object> request)
        {
            long id = Convert.ToInt64(request[(byte)ParameterCode.USER_ID]);
            MigrateUserInfo info = null;
            if (id == World.Profile.ID)
            {
                info = new MigrateUserInfo(World.Profile, new List<Character>(World.Characters.Values));
            }
            UserInfo player = World.Players.Find(p => p.UserID == id);
            if (player != null)
            {
                CharactersCollection chars;
                World.MembersCharacters.TryGetValue(id, out chars);
                info = new MigrateUserInfo { ID = player.UserID, name = player.Name, league = player.League, rating = player.Rating, hasSubscription = player.HasSubscription, stats = World.PlayersStats[id] };
                if (chars != null)
                {
                    foreach (Character ch in chars.Values) info.characters.Add(new MigrateCharacterInfo(ch));
                }
            }
            if (info == null)
            {
                return null;
            }
            ClanData clan = World.Clans.Find(c => c.members.GetMember(id) != null);
            if (clan != null)
            {
                info.clanUID = clan.baseData.uid;
                info.clanName = clan.baseData.name;
                info.clanIcon = clan.baseData.icon;
            }
            return new Dictionary<byte, object> { { (byte)ParameterCode.MIGRATION_INFO, info.ToByteArray() } };
        }
    }
}
