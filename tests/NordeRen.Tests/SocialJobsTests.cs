/*
 * Exercises SocialManager's friends, league chat, mail and Facebook sign-in against a
 * StandInServer booted to Main. Each test starts a call and steps the engine until a callback,
 * event or UI change shows the reply. It then checks both the client and the server's World.
 * Private members are reached by reflection, and UI components that prefabs would supply are
 * assembled by hand before use.
 */
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using TypeDefs.Codes;
using TypeDefs.General;
using TypeDefs.League;
using TypeDefs.Social;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.UI;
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
            // listed is set only when the friend list reply arrives.
            social.getFriendListServEvent += friends => listed = friends;
            bool? added = null, removed = null;
            UserInfo confirmed = null;
            social.friendAddedEvent += friend => confirmed = friend;
            // The request LOGIN brought waits for its accept panel (no prefab here).
            PropertyInfo invites = typeof(SocialManager).GetProperty("NewFriendshipInvites");
            // One invite, from user 2002, came with the login and waits because no accept-panel
            // prefab exists here.
            Assert.Equal(2002, Assert.Single((List<UserInfo>)invites.GetValue(social)).UserID);

            social.AddFriendServ(2001, result => added = result);
            // The return value is not asserted here. A reply that never arrives leaves added null,
            // and Assert.True then fails below.
            Boot.Until(() => added != null);
            social.GetFriendListServ();
            Boot.Until(() => listed != null);
            // The panel's Yes button.
            typeof(SocialManager).GetMethod("OnFriendshipRequestPanelClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(social, new object[] { 2002L, true });
            // Accepting 2002 through the panel handler raises friendAddedEvent with that user.
            Boot.Until(() => confirmed != null);
            // This removes 2001, the friend added above.
            social.RemoveFriendServ(2001, result => removed = result);
            Boot.Until(() => removed != null);

            Assert.True(added);
            Assert.Equal(2001, Assert.Single(listed.collection).UserID);
            Assert.Equal(2002, confirmed.UserID);
            Assert.True(removed);
            // On the server 2001 is gone and 2002 remains. The accepted invite is cleared on both
            // sides, and the client property becomes null rather than empty.
            Assert.Equal(new long[] { 2002 }, server.World.Friends.ConvertAll(f => f.UserID));
            Assert.Empty(server.World.FriendInvites);
            Assert.Null(invites.GetValue(social));
        }

        [Fact]
        public void AnUnknownFriendOrAMissingResultReportsFalse()
        {
            StandInServer server = Boot.ToMain();
            bool? added = null, rejected = null;
            // 999 is not a user the server knows, so the callback gets false.
            SocialManager.Instance.AddFriendServ(999, result => added = result);
            Boot.Until(() => added != null);
            // The handler now returns no result, and the callback still completes with false
            // rather than never firing.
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
            // Both events carry their payload as a serialized byte array, which is read back into
            // league types here.
            VServer.Instance.AddEventCallback(EventCode.ConnectedToChatRoom, (code, p) => room = Serializable<LeagueMessageCollection>.FromByteArray((byte[])p[47]));
            VServer.Instance.AddEventCallback(EventCode.NewChatMessage, (code, p) => sent = Serializable<LeagueMessage>.FromByteArray((byte[])p[47]));

            // Joins the room of the player's own league, taken from the profile.
            SocialManager.Instance.ConnectToChatRoom(NordeRen.Instance.User.Profile.LeagueUID);
            Boot.Until(() => room != null);
            SocialManager.Instance.SendMessageToChatRoom("hello league");
            Boot.Until(() => sent != null);
            SocialManager.Instance.DisconnectFromChatRoom();
            Boot.Steps(3);

            // The room is empty on joining, and the sent message comes back with the server
            // profile's ID as sender.
            Assert.Empty(room.collection);
            Assert.Equal("hello league", sent.text);
            Assert.Equal(server.World.Profile.ID, sent.userID);
            // Leaving sends exactly one DisconnectFromChatRoom request.
            Assert.Single(server.RequestsOf(OperationCode.DisconnectFromChatRoom));
        }

        /// <summary>
        /// Creates a named child under parent, with its local transform kept, and returns the
        /// component added to it. The row uses it to get its named children.
        /// </summary>
        static T Part<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void MailToThePlayerIsReadOnItsPageRepliedToAndDeleted()
        {
            StandInServer server = Boot.ToMain();
            // A message to the player's own ID lands in the same mailbox as the seeded one, giving
            // the page two rows.
            SocialManager.Instance.SendPersonalMessage(Seed.PLAYER_ID, "note to self");

            // The mail page and its message row as their prefabs wire them.
            GameObject go = new GameObject("MailPage");
            // The object stays inactive while fields are assigned, so Unity lifecycle callbacks
            // don't run against unset references.
            go.SetActive(false);
            MailPage page = go.AddComponent<MailPage>();
            page.innerPart = new GameObject("Inner");
            page.loaderPart = new GameObject("LoaderPart");
            page.loader = new GameObject("Loader").AddComponent<Loader>();
            page.noMailsLabel = new GameObject("NoMails");
            page.messagesContainer = new GameObject("Messages").transform;
            page.backButton = new GameObject("Back").AddComponent<Button>();
            GameObject row = new GameObject("MailMessageView");
            MailMessageView view = page.mailMessageViewPrefab = row.AddComponent<MailMessageView>();
            view.playerLabel = Part<Text>(row, "Player");
            view.messageLabel = Part<Text>(row, "Message");
            view.mainButton = Part<Button>(row, "Main");
            view.deleteButton = Part<Button>(row, "Delete");
            view.replyButton = Part<Button>(row, "Reply");
            view.replyInputField = Part<InputField>(row, "ReplyText");

            page.Open();
            // Rows appear in order: the seeded message first, then the note.
            Assert.True(Boot.Until(() => page.messagesContainer.childCount == 2));
            MailMessageView seeded = page.messagesContainer.GetChild(0).GetComponent<MailMessageView>();
            MailMessageView note = page.messagesContainer.GetChild(1).GetComponent<MailMessageView>();
            Assert.EndsWith("Rival #2001", seeded.playerLabel.text);
            Assert.Equal("Good fight yesterday!", seeded.messageLabel.text);
            Assert.Equal("note to self", note.messageLabel.text);

            // The seeded message is answered and the note deleted. Afterwards no message is left
            // on the server or on the page.
            seeded.replyInputField.text = "thanks";
            seeded.replyButton.onClick.Invoke();
            note.deleteButton.onClick.Invoke();
            Boot.Steps(3);

            Assert.Empty(server.World.Messages.collection);
            // The reply lands in user 2001's mailbox with the player as sender.
            PersonalMessage reply = Assert.Single(server.World.Mailboxes[2001]);
            Assert.Equal("thanks", reply.text);
            Assert.Equal(Seed.PLAYER_ID, reply.senderID);
            Assert.Equal(0, page.messagesContainer.childCount);
        }

        [Fact]
        public void FacebookSignInFromItsButtonIsCancelledWithoutAnAccountAndLinksANewOneWithItsReward()
        {
            StandInServer server = Boot.ToMain();
            // The button as its prefab builds it: a label and the connect reward's container.
            GameObject go = new GameObject("FBButton");
            go.AddComponent<Button>();
            new GameObject("Label").AddComponent<Text>().transform.SetParent(go.transform);
            ResourceContainer offer = new GameObject("ResourceContainer").AddComponent<ResourceContainer>();
            offer.iconImage = offer.gameObject.AddComponent<Image>();
            offer.countLabel = new GameObject("Count").AddComponent<Text>();
            offer.transform.SetParent(go.transform);
            // FBButton is added last, after the Button, label and reward container it uses already
            // exist. One step lets it start and show the reward while no account is linked.
            go.AddComponent<FBButton>();
            Boot.Steps(1);
            Assert.True(offer.gameObject.activeSelf);
            int gems = NordeRen.Instance.User.Inventory.GetResCount(TypeDefs.Resources.ResType.GEMS);

            // With no account available, the click signs nothing in and sends no SetFacebookID.
            go.GetComponent<Button>().onClick.Invoke();
            Boot.Steps(5);
            Assert.False(SocialManager.Instance.IsLoggedIn);
            Assert.Empty(server.RequestsOf(OperationCode.SetFacebookID));

            Boot.WithFacebookAccount("fb-new", () =>
            {
                go.GetComponent<Button>().onClick.Invoke();
                Assert.True(Boot.Until(() => NordeRen.Instance.User.Profile.FacebookID == "fb-new"));
            });
            Assert.Equal("fb-new", Assert.Single(server.RequestsOf(OperationCode.SetFacebookID))[(byte)ParameterCode.FB_USER_ID]);
            // Linking the new account grants 10 gems and hides the reward container.
            Assert.Equal(gems + 10, NordeRen.Instance.User.Inventory.GetResCount(TypeDefs.Resources.ResType.GEMS));
            Assert.False(offer.gameObject.activeSelf);
        }
    }
}
