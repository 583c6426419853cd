using System.Collections.Generic;
using GameServer;
using TypeDefs.Codes;
using TypeDefs.General;
using TypeDefs.League;
using TypeDefs.Social;
using TypeDefs.Utils;
using Xunit;

namespace NordeRen.Tests
{
    public class SocialJobsTests
    {
        [Fact]
        public void FriendsAreAddedListedConfirmedAndRemoved()
        {
            StandInServer server = Boot.ToMain();
            SocialManager social = SocialManager.Instance;
            UserInfoCollection listed = null;
            social.getFriendListServEvent += friends => listed = friends;
            bool? added = null, removed = null;
            UserInfo confirmed = null;

            social.AddFriendServ(2001, result => added = result);
            Boot.Until(() => added != null);
            social.GetFriendListServ();
            Boot.Until(() => listed != null);
            social.ConfirmFriendInviteServ(2002, (response, error) => confirmed = Serializable<UserInfo>.FromByteArray((byte[])response[48]));
            Boot.Until(() => confirmed != null);
            social.RemoveFriendServ(2001, result => removed = result);
            Boot.Until(() => removed != null);

            Assert.True(added);
            Assert.Equal(2001, Assert.Single(listed.collection).UserID);
            Assert.Equal(2002, confirmed.UserID);
            Assert.True(removed);
            Assert.Equal(new long[] { 2002 }, server.World.Friends.ConvertAll(f => f.UserID));
        }

        [Fact]
        public void AnUnknownFriendOrAMissingResultReportsFalse()
        {
            StandInServer server = Boot.ToMain();
            bool? added = null, rejected = null;
            SocialManager.Instance.AddFriendServ(999, result => added = result);
            Boot.Until(() => added != null);
            server.Handlers[OperationCode.RejectFriendInvite] = request => null;
            SocialManager.Instance.RejectFriendInviteServ(2001, result => rejected = result);
            Boot.Until(() => rejected != null);

            Assert.False(added);
            Assert.False(rejected);
        }

        [Fact]
        public void LeagueChatRoomDeliversItsMessagesToSubscribers()
        {
            StandInServer server = Boot.ToMain();
            LeagueMessageCollection room = null;
            LeagueMessage sent = null;
            VServer.Instance.AddEventCallback(EventCode.ConnectedToChatRoom, (code, p) => room = Serializable<LeagueMessageCollection>.FromByteArray((byte[])p[47]));
            VServer.Instance.AddEventCallback(EventCode.NewChatMessage, (code, p) => sent = Serializable<LeagueMessage>.FromByteArray((byte[])p[47]));

            SocialManager.Instance.ConnectToChatRoom(NordeRen.Instance.User.Profile.LeagueUID);
            Boot.Until(() => room != null);
            SocialManager.Instance.SendMessageToChatRoom("hello league");
            Boot.Until(() => sent != null);
            SocialManager.Instance.DisconnectFromChatRoom();
            Boot.Steps(3);

            Assert.Empty(room.collection);
            Assert.Equal("hello league", sent.text);
            Assert.Equal(server.World.Profile.ID, sent.userID);
            Assert.Single(server.RequestsOf(OperationCode.DisconnectFromChatRoom));
        }

        [Fact]
        public void MailIsFetchedSentAndDeleted()
        {
            StandInServer server = Boot.ToMain();
            server.World.Messages.collection.Add(new PersonalMessage("hi", 2001, "Rival", System.DateTime.UtcNow, 77));
            PersonalMessageCollection mail = null;
            SocialManager.Instance.onGetPersonalMessagesEvent += messages => mail = messages;

            SocialManager.Instance.GetPersonalMessages();
            Boot.Until(() => mail != null);
            SocialManager.Instance.SendPersonalMessage(2001, "reply");
            SocialManager.Instance.DeletePersonalMessage(77);
            Boot.Steps(3);

            Assert.Contains(mail.collection, m => m.ID == 77);
            Assert.Equal("reply", Assert.Single(server.World.SentMessages).text);
            Assert.DoesNotContain(server.World.Messages.collection, m => m.ID == 77);
        }

        [Fact]
        public void FacebookDoesNothingOffTheDeviceWhenNotLoggedIn()
        {
            StandInServer server = Boot.ToMain();
            bool called = false;

            Assert.False(SocialManager.Instance.InitSocNetwork(ok => called = true));
            SocialManager.Instance.Login(ok => called = true);
            SocialManager.Instance.Logout();
            Boot.Steps(5);

            Assert.False(called);
            Assert.False(SocialManager.Instance.IsLoggedIn);
            Assert.Empty(server.RequestsOf(OperationCode.SetFacebookID));
        }
    }
}
