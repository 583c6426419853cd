// Plain stand-in for the game's server (not a rebuild: no game rules): story quests, challenges and their ratings, league tops and the league switch.
using System;
using System.Collections.Generic;
using TypeDefs.Challenge;
using TypeDefs.Character;
using TypeDefs.Codes;
using TypeDefs.Combat;
using TypeDefs.Consumables;
using TypeDefs.General;
using TypeDefs.General.User;
using TypeDefs.League;
using TypeDefs.Resources;
using TypeDefs.Social;
using TypeDefs.Stories;

namespace GameServer
{
    public partial class World
    {
        /// <summary>Null: there is no active challenge.</summary>
        public ChallengeInfo ActiveChallenge = Seed.ActiveChallenge();
        /// <summary>The player's points in the active challenge.</summary>
        public int ChallengePoints;
        /// <summary>Quest uids started at least once (START_STORY answers "is new" for the others).</summary>
        public readonly HashSet<string> StartedQuests = new HashSet<string>();
    }

    public static partial class Seed
    {
        public static readonly string[] QUESTS = { "QUEST_1", "QUEST_2" };

        /// <summary>The active story's quests: one opponent each, gold and gems as reward.</summary>
        static List<StoryQuestInfo> StoryQuests()
        {
            List<StoryQuestInfo> quests = new List<StoryQuestInfo>();
            foreach (string uid in QUESTS)
            {
                Reward reward = new Reward();
                reward.ress.Add(new Resource(ResType.GOLD, 50));
                reward.ress.Add(new Resource(ResType.GEMS, 5));
                quests.Add(new StoryQuestInfo
                {
                    uid = uid,
                    arenaProps = new ArenaProperties { combatType = ArenaProperties.CombatType.DUEL, combatSubType = ArenaProperties.CombatSubType.SOLO, maxPlayers = 2, environment = "arena_1", conditions = new List<ArenaConditionsInfo>() },
                    allies = new List<NPCCharacter>(),
                    opponents = new List<NPCCharacter> { new NPCCharacter { characterUID = CHARACTERS[2], name = "Nightmare", level = 1, characterSkin = "default", gears = new List<string>() } },
                    reward = reward,
                });
            }
            return quests;
        }

        public static ChallengeInfo ActiveChallenge()
        {
            return new ChallengeInfo
            {
                type = ChallengeInfo.ChallengeType.TEAM,
                starTime = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                endTime = new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc),
            };
        }
    }

    public partial class StandInServer
    {
        partial void AddStoryHandlers()
        {
            Handlers[OperationCode.StartStoryQuest] = StartStoryQuest;
            Handlers[OperationCode.ClaimQuestReward] = ClaimQuestReward;
            Handlers[OperationCode.GetStoryCharacter] = GetStoryChest;
            Handlers[OperationCode.GetActiveChallenge] = GetActiveChallenge;
            Handlers[OperationCode.GetChallengeRatings] = GetChallengeRatings;
            Handlers[OperationCode.GetLeagueTop] = GetLeagueTop;
            Handlers[OperationCode.GetFriendsTop] = GetFriendsTop;
        }

        /// <summary>The quest list of the player's difficulty, picked as the client picks it (0 easy, 1 medium, else hard).</summary>
        List<StoryQuestInfo> StoryQuestList()
        {
            switch (World.Profile.StoryProgress.diffuculty)
            {
                case 0: return World.ActiveStory.easy;
                case 1: return World.ActiveStory.medium;
                default: return World.ActiveStory.hard;
            }
        }

        /// <summary>Answers "is new" and pushes the match of the player's current quest (its arena), its battle ready.</summary>
        Dictionary<byte, object> StartStoryQuest(Dictionary<byte, object> request)
        {
            List<StoryQuestInfo> quests = StoryQuestList();
            int index = World.Profile.StoryProgress.questIndex;
            if (index >= quests.Count)
            {
                return Error("No quest to start.");
            }
            StoryQuestInfo quest = quests[index];
            // The battle is set up the way the combat handlers (Combat.cs) set up a found match.
            World.Arena = quest.arenaProps;
            World.Match = NewMatch(World.Arena.combatType, World.Arena.combatSubType);
            World.Combat = NewCombat();
            PushEvent(EventCode.MatchFound, new Dictionary<byte, object>
            {
                { (byte)ParameterCode.ARENA_PROPS, World.Arena.ToByteArray() },
                { (byte)ParameterCode.MATCH_INFO, World.Match.ToByteArray() },
            });
            return new Dictionary<byte, object> { { 11, World.StartedQuests.Add(quest.uid) } };
        }

        /// <summary>The reward of the finished quest (the one before questIndex), if unclaimed; else no REWARD.</summary>
        Dictionary<byte, object> ClaimQuestReward(Dictionary<byte, object> request)
        {
            UserStoryProgress progress = World.Profile.StoryProgress;
            List<StoryQuestInfo> quests = StoryQuestList();
            if (!progress.unclaimedQuestReward || progress.questIndex < 1 || progress.questIndex > quests.Count)
            {
                return null;
            }
            Reward reward = quests[progress.questIndex - 1].reward;
            foreach (Resource res in reward.ress)
            {
                if (res.type == ResType.GOLD || res.type == ResType.GEMS) World.Profile.Inventory.AddRes(res);
            }
            progress.unclaimedQuestReward = false;
            return new Dictionary<byte, object> { { (byte)ParameterCode.REWARD, reward.ToByteArray() } };
        }

        /// <summary>The story chest: its type from the story, its resources the chest config's least; marks it claimed.</summary>
        Dictionary<byte, object> GetStoryChest(Dictionary<byte, object> request)
        {
            ChestContent content = new ChestContent { type = World.ActiveStory.chestReward[0] };
            foreach (Resource res in Seed.Chests().GetInfoLeagueType(Seed.LEAGUE, content.type).ress)
            {
                content.reward.ress.Add(new Resource(res.type, res.count));
            }
            World.Profile.Inventory.AddRess(content.reward.ress);
            World.Profile.StoryProgress.chestClaimed = true;
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.STORY_PROGRESS, World.Profile.StoryProgress.ToByteArray() },
                { (byte)ParameterCode.CHEST_CONTENT, content.ToByteArray() },
            };
        }

        /// <summary>The reply is empty; the challenge and the player's points come as the ActiveChallenge event.</summary>
        Dictionary<byte, object> GetActiveChallenge(Dictionary<byte, object> request)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            if (World.ActiveChallenge != null)
            {
                parameters[(byte)ParameterCode.CHALLENGEINFO] = World.ActiveChallenge.ToByteArray();
                parameters[(byte)ParameterCode.CHALLENGEPTS] = World.ChallengePoints;
            }
            PushEvent(EventCode.ActiveChallenge, parameters);
            return null;
        }

        /// <summary>The reply is empty; the rating (the player and the world's other players) comes as an event.</summary>
        Dictionary<byte, object> GetChallengeRatings(Dictionary<byte, object> request)
        {
            ChallengeRating rating = new ChallengeRating();
            rating.top.Add(new UserInfo(World.Profile));
            rating.top.AddRange(World.Players);
            rating.near.Add(new UserInfo(World.Profile));
            PushEvent(EventCode.ChallengeRating, new Dictionary<byte, object> { { (byte)ParameterCode.CHALLENGE_RATING, rating.ToByteArray() } });
            return null;
        }

        /// <summary>The player and the world's players of the same league.</summary>
        Dictionary<byte, object> GetLeagueTop(Dictionary<byte, object> request)
        {
            LeagueTop top = new LeagueTop();
            top.Top.Add(new UserInfo(World.Profile));
            top.Top.AddRange(World.Players.FindAll(p => p.League == World.Profile.LeagueUID));
            return new Dictionary<byte, object> { { 29, top.ToByteArray() } };
        }

        /// <summary>The player and the player's friends.</summary>
        Dictionary<byte, object> GetFriendsTop(Dictionary<byte, object> request)
        {
            UserInfoCollection top = new UserInfoCollection();
            top.collection.Add(new UserInfo(World.Profile));
            top.collection.AddRange(World.Friends);
            return new Dictionary<byte, object> { { 30, top.ToByteArray() } };
        }

        /// <summary>
        /// The league switch a fight ends with (tests call it while the client is in combat): moves the
        /// player to the league and pushes LEAGUE_SWITCH with that league's reward and its chests' contents.
        /// </summary>
        public void SwitchLeague(int league)
        {
            World.Profile.LeagueUID = league;
            Reward reward = Seed.Leagues().collection[league].reward;
            ChestContentCollection chests = new ChestContentCollection();
            foreach (ChestInfo.ChestType type in reward.chests) chests.collection.Add(new ChestContent { type = type });
            PushEvent(EventCode.OnLeagueUpdate, new Dictionary<byte, object>
            {
                { (byte)ParameterCode.LEAGUE, league },
                { 8, reward.ToByteArray() },
                { 13, chests.ToByteArray() },
            });
        }
    }
}
