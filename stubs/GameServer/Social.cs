// Plain stand-in for the game's server (not a rebuild: no game rules): friends, league chat rooms and personal messages.
using System;
using System.Collections.Generic;
using TypeDefs.Codes;
using TypeDefs.General;
using TypeDefs.League;
using TypeDefs.Social;

namespace GameServer
{
    public partial class World
    {
        /// <summary>Other players known to the world: the ones a friend id may name.</summary>
        public readonly List<UserInfo> Players = new List<UserInfo>
        {
            new UserInfo(2001, "Rival", null, 1, 10, true, DateTime.UtcNow, false),
            new UserInfo(2002, "Buddy", null, 1, 20, false, DateTime.UtcNow, false),
        };
        public readonly List<UserInfo> Friends = new List<UserInfo>();
        /// <summary>Friend requests to the player not yet confirmed or refused (LOGIN sends them).</summary>
        public readonly List<UserInfo> FriendInvites = new List<UserInfo>
        {
            new UserInfo(2002, "Buddy", null, 1, 20, false, DateTime.UtcNow, false),
        };
        /// <summary>The other players' PvP stats, by user id (their profiles show them).</summary>
        public readonly Dictionary<long, UserStats> PlayersStats = new Dictionary<long, UserStats>
        {
            { 2001, new UserStats { wins = 3, defeats = 1 } },
            { 2002, new UserStats() },
        };
        /// <summary>League uid to its chat room's messages.</summary>
        public readonly Dictionary<int, LeagueMessageCollection> ChatRooms = new Dictionary<int, LeagueMessageCollection>();
        /// <summary>The other players' mailboxes, by user id (the player's is Messages).</summary>
        public readonly Dictionary<long, List<PersonalMessage>> Mailboxes = new Dictionary<long, List<PersonalMessage>>();
        public long NextMessageID = 2;
    }

    public partial class StandInServer
    {
        private int _chatRoom;

        partial void AddSocialHandlers()
        {
            Handlers[OperationCode.GetFriendList] = request => new Dictionary<byte, object> { { 23, new UserInfoCollection { collection = World.Friends }.ToByteArray() } };
            Handlers[OperationCode.AddFriend] = request => BoolResult(AddFriend(FriendID(request)) != null);
            Handlers[OperationCode.RemoveFriend] = request => BoolResult(World.Friends.RemoveAll(f => f.UserID == FriendID(request)) > 0);
            Handlers[OperationCode.RejectFriendInvite] = request => BoolResult(World.FriendInvites.RemoveAll(f => f.UserID == FriendID(request)) > 0);
            Handlers[OperationCode.ConfirmFriendInvite] = ConfirmFriendInvite;
            Handlers[OperationCode.ConnectToChatRoom] = ConnectToChatRoom;
            Handlers[OperationCode.SendMessageToChatRoom] = SendMessageToChatRoom;
            Handlers[OperationCode.SendPersonalMessage] = SendPersonalMessage;
            Handlers[OperationCode.DeletePersonalMessage] = request =>
            {
                World.Messages.collection.RemoveAll(m => m.ID == Convert.ToInt64(request[(byte)ParameterCode.TARGET_USER_ID]));
                return null;
            };
        }

        static long FriendID(Dictionary<byte, object> request)
        {
            return Convert.ToInt64(request[(byte)ParameterCode.WIN_BONUS_CURRENCY]);
        }

        static Dictionary<byte, object> BoolResult(bool result)
        {
            return new Dictionary<byte, object> { { 11, result } };
        }

        UserInfo AddFriend(long id)
        {
            UserInfo player = World.Players.Find(p => p.UserID == id);
            if (player != null && !World.Friends.Contains(player))
            {
                World.Friends.Add(player);
            }
            return player;
        }

        Dictionary<byte, object> ConfirmFriendInvite(Dictionary<byte, object> request)
        {
            World.FriendInvites.RemoveAll(f => f.UserID == FriendID(request));
            UserInfo friend = AddFriend(FriendID(request));
            return friend == null ? null : new Dictionary<byte, object> { { 48, friend.ToByteArray() } };
        }

        Dictionary<byte, object> ConnectToChatRoom(Dictionary<byte, object> request)
        {
            _chatRoom = Convert.ToInt32(request[(byte)ParameterCode.LEVEL_INDEX]);
            if (!World.ChatRooms.ContainsKey(_chatRoom))
            {
                World.ChatRooms[_chatRoom] = new LeagueMessageCollection();
            }
            PushEvent(EventCode.ConnectedToChatRoom, new Dictionary<byte, object> { { 47, World.ChatRooms[_chatRoom].ToByteArray() } });
            return null;
        }

        Dictionary<byte, object> SendMessageToChatRoom(Dictionary<byte, object> request)
        {
            LeagueMessage message = new LeagueMessage((string)request[(byte)ParameterCode.SKIN_ID], World.Profile.ID, World.Profile.Name);
            World.ChatRooms[_chatRoom].collection.Add(message);
            PushEvent(EventCode.NewChatMessage, new Dictionary<byte, object> { { 47, message.ToByteArray() } });
            return null;
        }

        /// <summary>The message lands in the target's mailbox (the player's own is the one GET_MAIL answers).</summary>
        Dictionary<byte, object> SendPersonalMessage(Dictionary<byte, object> request)
        {
            long target = Convert.ToInt64(request[(byte)ParameterCode.TARGET_USER_ID]);
            List<PersonalMessage> mailbox;
            if (target == World.Profile.ID) mailbox = World.Messages.collection;
            else if (!World.Mailboxes.TryGetValue(target, out mailbox)) World.Mailboxes[target] = mailbox = new List<PersonalMessage>();
            mailbox.Add(new PersonalMessage((string)request[(byte)ParameterCode.SKIN_ID], World.Profile.ID, World.Profile.Name, DateTime.UtcNow, World.NextMessageID++));
            return null;
        }
    }
}
