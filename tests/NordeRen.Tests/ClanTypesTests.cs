/*
 * Checks the clan data types on their own, with no server or boot: chat order after a message is
 * replaced, a message subclass read back through its base type, the role enum's two spellings and
 * its rank order, members keyed by user id, the scheduling of a periodic clan event, and lookups
 * with unknown ids.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Clans.Chat;
using TypeDefs.Clans.ClanData;
using TypeDefs.Clans.InfoSettings;
using TypeDefs.Utils;
using Xunit;

namespace NordeRen.Tests
{
    public class ClanTypesTests
    {
        /// <summary>
        /// Each message gets a fresh Guid; the replacement in the chat fact copies the old Guid by
        /// hand.
        /// </summary>
        private static ClanTextMessage Text(string text, DateTime created)
        {
            ClanTextMessage msg = new ClanTextMessage();
            msg.Guid = Guid.NewGuid();
            msg.msgText = text;
            msg.created = created;
            return msg;
        }

        [Fact]
        public void ChatKeepsCreationOrderWhenAnUpdatedMessageIsAddedBack()
        {
            // A fixed UTC instant; the three messages are one minute apart.
            DateTime t = new DateTime(2020, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            ClanChat chat = new ClanChat();
            ClanTextMessage a = Text("a", t);
            ClanTextMessage b = Text("b", t.AddMinutes(1));
            ClanTextMessage c = Text("c", t.AddMinutes(2));
            chat.AddMessage(a);
            chat.AddMessage(b);
            chat.AddMessage(c);

            // An update replaces b: the caller removes the old copy from the chat's own list and
            // adds the new one, which goes back between a and c.
            ClanTextMessage b2 = Text("b2", b.created);
            b2.Guid = b.Guid;
            // Removal goes through the list GetMessages returns, so this depends on it being the
            // chat's own list. b2 coming back between a and c shows AddMessage places messages by
            // created time, not by arrival.
            chat.GetMessages().Remove(b);
            chat.AddMessage(b2);

            Assert.Equal(new[] { "a", "b2", "c" },
                chat.GetMessages().ConvertAll(m => ((ClanTextMessage)m).msgText).ToArray());
        }

        [Fact]
        public void MessageSubclassTravelsAsClanMsgA()
        {
            ClanSmRequest req = new ClanSmRequest();
            req.Guid = Guid.NewGuid();
            req.smUID = "sm";
            req.maxAmount = 10;
            req.donators.Add(7, new ClanSmDonate { amount = 2 });

            // Serialised as ClanSmRequest and read back as ClanMsgA. IsType checks the exact
            // runtime type, and the donators dictionary survives the trip.
            ClanMsgA back = Serializable<ClanMsgA>.FromByteArray(req.ToByteArray());

            ClanSmRequest got = Assert.IsType<ClanSmRequest>(back);
            Assert.Equal(req.Guid, got.Guid);
            Assert.Equal(2, got.donators[7].amount);
        }

        [Fact]
        public void RoleNamesOfBothSpellingsMeanTheSameRanks()
        {
            Assert.Equal(ClanMember.Role.None, ClanMember.Role.GUEST);
            Assert.Equal(ClanMember.Role.None, ClanMember.Role.NONE);
            Assert.Equal(ClanMember.Role.Leader, ClanMember.Role.LEADER);
            Assert.Equal(ClanMember.Role.Officer, ClanMember.Role.CO_LEADER);
            Assert.Equal(0, (int)ClanMember.Role.None);
            // Promotion subtracts one.
            Assert.Equal(ClanMember.Role.Officer, ClanMember.Role.Member - 1);
            Assert.Equal(ClanMember.Role.Leader, ClanMember.Role.Officer - 1);
        }

        [Fact]
        public void MembersAreFoundAddedAndRemovedByUserId()
        {
            ClanMembers members = new ClanMembers();
            members.AddMember(new ClanMember { userID = 5, role = ClanMember.Role.Member });
            // A second add with the same userID replaces the first: the count stays 1, and the
            // later role, Officer, wins.
            members.AddMember(new ClanMember { userID = 5, role = ClanMember.Role.Officer });

            Assert.Equal(1, members.MemberAmount);
            Assert.Equal(ClanMember.Role.Officer, members.GetMember(5).role);
            Assert.Null(members.GetMember(6));

            // Removal matches on userID alone; the role passed in differs from the stored one.
            members.RemoveMember(new ClanMember { userID = 5, role = ClanMember.Role.GUEST });
            Assert.Equal(0, members.MemberAmount);
        }

        [Fact]
        public void ScheduledEventGivesTheCurrentRunOrElseTheNext()
        {
            DateTime now = DateTime.UtcNow;
            ClanEventInfo info = new ClanEventInfo();
            info.type = ClanEventData.EventType.WAR;
            // Runs last 2 hours and repeat every day from start.
            info.duration = TimeSpan.FromHours(2);
            info.period = TimeSpan.FromDays(1);

            // A run that started an hour ago is still going.
            info.start = now.AddDays(-3).AddHours(-1);
            ClanEventData current = ClanEventData.GetNextOrCurrentEvent(info);
            Assert.Equal(ClanEventData.EventType.WAR, current.type);
            Assert.Equal(info.start.AddDays(3) + info.duration, current.end);

            // A run that ended an hour ago is followed by the next day's.
            info.start = now.AddDays(-3).AddHours(-3);
            Assert.Equal(info.start.AddDays(4) + info.duration, ClanEventData.GetNextOrCurrentEvent(info).end);

            // Before the first run, the first run.
            info.start = now.AddHours(5);
            Assert.Equal(info.start + info.duration, ClanEventData.GetNextOrCurrentEvent(info).end);
        }

        [Fact]
        public void TrapsAndRewardsAnswerNothingForUnknownIds()
        {
            TrapCollection traps = new TrapCollection();
            traps.Traps.Add("t", new IntIntPair(3, 1));
            Assert.Equal(1, traps.GetTrap("t").second);
            // Unknown trap ids give null, and unknown users cannot claim a reward.
            Assert.Null(traps.GetTrap("x"));

            ClanRewardData reward = new ClanRewardData();
            reward.usersToReward.Add(9);
            Assert.True(reward.CanClaimReward(9));
            Assert.False(reward.CanClaimReward(10));
        }
    }
}
