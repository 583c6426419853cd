// Plain stand-in for the game's server (not a rebuild: no game rules): parties, a match found at once, a friend challenge, and the server's part of a battle.
using System;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Character.Specials;
using TypeDefs.Codes;
using TypeDefs.Combat;
using TypeDefs.Combat.Effects;
using TypeDefs.Combat.Logic;
using TypeDefs.Consumables;
using TypeDefs.General.Matchmaking;
using TypeDefs.Utils.Config;

namespace GameServer
{
    /// <summary>The player's party, the match and the battle of the moment (null when there is none).</summary>
    public partial class World
    {
        public PartyInfo Party;
        public ArenaProperties Arena;
        public MatchInfo Match;
        /// <summary>The battle going on; while it is set a login resumes it.</summary>
        public CombatStateInfo Combat;
        /// <summary>The player's id inside the battle.</summary>
        public int CombatPlayerID = 1;
        /// <summary>Set by ACCEPT_CHALLENGE: the friend's room is ready once the client is back on the server.</summary>
        public bool ChallengeAccepted;
    }

    public partial class StandInServer
    {
        /// <summary>The opponent every match is found against: a player of the world with the player's active character.</summary>
        public const long OPPONENT_ID = -1;
        public const string OPPONENT_NAME = "Rival";

        partial void AddCombatHandlers()
        {
            Handlers[OperationCode.CreateParty] = CreateParty;
            Handlers[OperationCode.FindPartyMatch] = FindPartyMatch;
            Handlers[OperationCode.StopSearchPartyMatch] = request => null;
            Handlers[OperationCode.LeaveParty] = LeaveParty;
            Handlers[OperationCode.AddPlayerToParty] = AddPlayerToParty;
            Handlers[OperationCode.KickPlayerFromParty] = KickPlayerFromParty;
            Handlers[OperationCode.ConfirmPartyInvite] = ConfirmPartyInvite;
            Handlers[OperationCode.RejectPartyInvite] = request => null;
            Handlers[OperationCode.PlayerReadyToBattle] = PlayerReadyToBattle;

            Handlers[OperationCode.ChallengeFriend] = ChallengeFriend;
            Handlers[OperationCode.CancelChallenge] = CancelChallenge;
            Handlers[OperationCode.AcceptChallenge] = AcceptChallenge;
            Handlers[OperationCode.ReestablishConnection] = ReestablishConnection;

            Handlers[OperationCode.BattleLoadingComplete] = BattleLoadingComplete;
            Handlers[OperationCode.GetCombatState] = GetCombatState;
            Handlers[OperationCode.SelectOpponent] = SelectOpponent;
            Handlers[OperationCode.Turn] = Turn;
            Handlers[OperationCode.UseSpecialMove] = UseSpecialMove;
            Handlers[OperationCode.UseConsumable] = UseConsumable;
            Handlers[OperationCode.SendSticker] = SendSticker;
            Handlers[OperationCode.GetUserProfile] = GetUserProfile;

            // A login while a battle goes on tells the client to resume it.
            Func<Dictionary<byte, object>, Dictionary<byte, object>> login = Handlers[OperationCode.Login];
            Handlers[OperationCode.Login] = request =>
            {
                Dictionary<byte, object> reply = login(request);
                if (World.Combat != null)
                {
                    reply[(byte)ResponseParameterCode.ArenProperties] = World.Arena.ToByteArray();
                    reply[(byte)ResponseParameterCode.MatchInfo] = World.Match.ToByteArray();
                }
                return reply;
            };
        }

        // ---- parties and matches ----

        Dictionary<byte, object> CreateParty(Dictionary<byte, object> request)
        {
            ArenaProperties.CombatType type = (ArenaProperties.CombatType)Convert.ToInt32(request[(byte)ParameterCode.LEVEL_INDEX]);
            ArenaProperties.CombatSubType subType = (ArenaProperties.CombatSubType)Convert.ToInt32(request[(byte)ParameterCode.SLOT_ID]);
            World.Party = new PartyInfo(type, subType, 1);
            PartyPlayerInfo me = PlayerOf();
            me.isMaster = true;
            me.status = PartyPlayerInfo.Status.IN_PARTY;
            World.Party.players.Add(me);
            PushPartyUpdate();
            return null;
        }

        Dictionary<byte, object> FindPartyMatch(Dictionary<byte, object> request)
        {
            World.Party.status = PartyInfo.Status.SEARCH;
            PushMatchFound();
            return null;
        }

        Dictionary<byte, object> LeaveParty(Dictionary<byte, object> request)
        {
            World.Party = null;
            return null;
        }

        /// <summary>Any user of the world can be invited: the invitee joins the party at once.</summary>
        Dictionary<byte, object> AddPlayerToParty(Dictionary<byte, object> request)
        {
            long friendID = Convert.ToInt64(request[(byte)ParameterCode.WIN_BONUS_CURRENCY]);
            PartyPlayerInfo friend = new PartyPlayerInfo(new PlayerInfo(friendID, Seed.LEAGUE, "Friend " + friendID, ActiveCharacter()));
            friend.status = PartyPlayerInfo.Status.IN_PARTY;
            World.Party.players.Add(friend);
            PushPartyUpdate();
            return new Dictionary<byte, object> { { (byte)ParameterCode.INVITATION_RESULT, true } };
        }

        Dictionary<byte, object> KickPlayerFromParty(Dictionary<byte, object> request)
        {
            long friendID = Convert.ToInt64(request[(byte)ParameterCode.WIN_BONUS_CURRENCY]);
            World.Party.players.RemoveAll(p => p.pInfo.userID == friendID);
            PushPartyUpdate();
            return null;
        }

        /// <summary>The player joins the party of the one who invited them.</summary>
        Dictionary<byte, object> ConfirmPartyInvite(Dictionary<byte, object> request)
        {
            long friendID = Convert.ToInt64(request[(byte)ParameterCode.WIN_BONUS_CURRENCY]);
            World.Party = new PartyInfo(ArenaProperties.CombatType.PVP, ArenaProperties.CombatSubType.NONE, 1);
            PartyPlayerInfo master = new PartyPlayerInfo(new PlayerInfo(friendID, Seed.LEAGUE, "Friend " + friendID, ActiveCharacter()));
            master.isMaster = true;
            master.status = PartyPlayerInfo.Status.IN_PARTY;
            PartyPlayerInfo me = PlayerOf();
            me.status = PartyPlayerInfo.Status.IN_PARTY;
            World.Party.players.Add(master);
            World.Party.players.Add(me);
            PushPartyUpdate();
            return null;
        }

        /// <summary>The player is ready: the match is updated and found at once.</summary>
        Dictionary<byte, object> PlayerReadyToBattle(Dictionary<byte, object> request)
        {
            if (World.Match == null) World.Match = NewMatch(World.Party.cType, World.Party.cSubType);
            World.Match.teams[1][0].status = PartyPlayerInfo.Status.READY;
            PushEvent(EventCode.MatchUpdate, new Dictionary<byte, object> { { (byte)ParameterCode.MATCH_INFO, World.Match.ToByteArray() } });
            PushMatchFound();
            return null;
        }

        void PushPartyUpdate()
        {
            PushEvent(EventCode.PartyUpdate, new Dictionary<byte, object> { { (byte)ParameterCode.PARTY_INFO, World.Party.ToByteArray() } });
        }

        /// <summary>The match of the party against the world's opponent, with a battle ready to start.</summary>
        void PushMatchFound()
        {
            ArenaProperties.CombatType type = World.Party.cType;
            ArenaProperties.CombatSubType subType = World.Party.cSubType;
            if (World.Match == null) World.Match = NewMatch(type, subType);
            World.Arena = new ArenaProperties { combatType = type, combatSubType = subType, maxPlayers = 2 };
            World.Party.status = PartyInfo.Status.BATTLE;
            World.Combat = NewCombat();
            PushEvent(EventCode.MatchFound, new Dictionary<byte, object>
            {
                { (byte)ParameterCode.ARENA_PROPS, World.Arena.ToByteArray() },
                { (byte)ParameterCode.MATCH_INFO, World.Match.ToByteArray() },
                { (byte)ParameterCode.CAN_COMBAT_START, true },
            });
        }

        MatchInfo NewMatch(ArenaProperties.CombatType type, ArenaProperties.CombatSubType subType)
        {
            MatchInfo match = new MatchInfo(type, subType, 2);
            PartyPlayerInfo me = PlayerOf();
            me.mInfo = new PlayerMatchInfo { teamID = 1, playerID = World.CombatPlayerID };
            PartyPlayerInfo opponent = new PartyPlayerInfo(new PlayerInfo(OPPONENT_ID, Seed.LEAGUE, OPPONENT_NAME, ActiveCharacter()));
            opponent.mInfo = new PlayerMatchInfo { teamID = 2, playerID = World.CombatPlayerID + 1 };
            match.teams[1].Add(me);
            match.teams[2].Add(opponent);
            return match;
        }

        PartyPlayerInfo PlayerOf()
        {
            return new PartyPlayerInfo(new PlayerInfo(World.Profile, ActiveCharacter()));
        }

        Character ActiveCharacter()
        {
            return World.Characters.Get(World.Profile.ActiveCharID);
        }

        // ---- friend challenge ----

        /// <summary>The friend accepts at once: their room is ready.</summary>
        Dictionary<byte, object> ChallengeFriend(Dictionary<byte, object> request)
        {
            World.Party = new PartyInfo(ArenaProperties.CombatType.NONE, ArenaProperties.CombatSubType.FRIENDLY, 1);
            World.Match = null;
            PushEvent(EventCode.FriendRoomReady, new Dictionary<byte, object>
            {
                { (byte)ParameterCode.MATCH_INFO, new MatchInfo(ArenaProperties.CombatType.NONE, ArenaProperties.CombatSubType.FRIENDLY, 2).ToByteArray() },
            });
            return new Dictionary<byte, object> { { (byte)ResponseParameterCode.BoolData, true } };
        }

        Dictionary<byte, object> CancelChallenge(Dictionary<byte, object> request)
        {
            World.Party = null;
            PushEvent(EventCode.CancelChallenge, null);
            return new Dictionary<byte, object> { { (byte)ResponseParameterCode.BoolData, true } };
        }

        /// <summary>The challenge is played on this same server: the client is sent to it again.</summary>
        Dictionary<byte, object> AcceptChallenge(Dictionary<byte, object> request)
        {
            World.ChallengeAccepted = true;
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.STATUS, true },
                { (byte)ParameterCode.PHOTON_APP_ID, GameServerHost },
                { (byte)ParameterCode.ADDRESS, GameServerPort.ToString() },
            };
        }

        Dictionary<byte, object> ReestablishConnection(Dictionary<byte, object> request)
        {
            if (World.ChallengeAccepted)
            {
                World.ChallengeAccepted = false;
                World.Party = new PartyInfo(ArenaProperties.CombatType.NONE, ArenaProperties.CombatSubType.FRIENDLY, 1);
                World.Match = null;
                PushEvent(EventCode.FriendRoomReady, new Dictionary<byte, object>
                {
                    { (byte)ParameterCode.MATCH_INFO, new MatchInfo(ArenaProperties.CombatType.NONE, ArenaProperties.CombatSubType.FRIENDLY, 2).ToByteArray() },
                });
            }
            return new Dictionary<byte, object> { { (byte)ParameterCode.RESULT, true } };
        }

        // ---- the battle ----

        /// <summary>The two fighters of the match, made by TypeDefs' CombatCharacter; the player offends first.</summary>
        CombatStateInfo NewCombat()
        {
            CombatStateInfo state = new CombatStateInfo { teams = new Dictionary<int, Dictionary<int, CombatCharacter>>() };
            foreach (KeyValuePair<int, List<PartyPlayerInfo>> team in World.Match.teams)
            {
                state.teams[team.Key] = new Dictionary<int, CombatCharacter>();
                foreach (PartyPlayerInfo player in team.Value)
                {
                    state.teams[team.Key][player.mInfo.playerID] = Fighter(player.mInfo.playerID, team.Key, player.pInfo.character);
                }
            }
            List<CombatCharacter> order = TurnOrder(state);
            foreach (CombatCharacter cc in order)
            {
                cc.phase = cc == order[0] ? CombatCharacter.Phase.OFFENSE : CombatCharacter.Phase.WAIT;
                cc.currentEnemyID = order.Find(other => other.teamId != cc.teamId).ID;
                Forward(cc);
            }
            return state;
        }

        /// <summary>The player's fighter carries the profile's active consumables (SET_ACTIVE_CONSUMABLES), as the config gives them; the opponent none.</summary>
        CombatCharacter Fighter(int id, int teamID, Character character)
        {
            SMCollection specials = Seed.Specials();
            List<SMBase> deck = new List<SMBase>();
            foreach (string uid in character.ActiveSpecials) deck.Add(specials.GetSM(uid, 1));
            ConsumablesCollection configs = World.Config<ConsumablesCollection>(ConfigNames.CONSUM_INFO);
            List<Consumable> consumables = new List<Consumable>();
            if (id == World.CombatPlayerID)
            {
                foreach (string uid in World.Profile.ActiveConsumables) consumables.Add(new Consumable(configs.Get(uid).data));
            }
            CombatCharacter cc = new CombatCharacter(id, teamID, character.Base, deck, consumables, new Modifiers(), new List<string>());
            cc.RefreshHand(deck.Count);
            return cc;
        }

        /// <summary>What TypeDefs' combat classes raise while the battle goes on is told to the client.</summary>
        void Forward(CombatCharacter cc)
        {
            cc.onAddEffect += (c, effect) => PushEvent(EventCode.OnAddEffect, CCEvent(c, (byte)EventParameterCode.EffectObj, effect.ToByteArray()));
            cc.onRemoveEffect += (c, effect) => PushEvent(EventCode.OnRemoveEffect, CCEvent(c, (byte)EventParameterCode.EffectObj, effect.ToByteArray()));
            cc.onAddSpecials += (c, sm) => { if (sm != null) PushEvent(EventCode.OnAddSpecials, CCEvent(c, (byte)EventParameterCode.SMBaseObj, sm.ToByteArray())); };
            cc.onRemoveSpecials += (c, sm) => { if (sm != null) PushEvent(EventCode.OnRemoveSpecials, CCEvent(c, (byte)EventParameterCode.SMBaseObj, sm.ToByteArray())); };
            cc.onManaChange += (c, amount) => PushEvent(EventCode.OnAddMana, CCEvent(c, (byte)EventParameterCode.CombatCharObject, c.ToByteArray()));
            cc.onEffectAffect += affect => PushEvent(EventCode.OnEffectAffect, new Dictionary<byte, object>
            {
                { (byte)EventParameterCode.EffectAffect, affect.ToByteArray() },
                { (byte)EventParameterCode.CombatState, World.Combat.ToByteArray() },
            });
        }

        static Dictionary<byte, object> CCEvent(CombatCharacter cc, byte key, byte[] value)
        {
            return new Dictionary<byte, object> { { key, value }, { (byte)EventParameterCode.CombatCharObject, cc.ToByteArray() } };
        }

        /// <summary>The fighters in the order of the state's teams.</summary>
        static List<CombatCharacter> TurnOrder(CombatStateInfo state)
        {
            List<CombatCharacter> order = new List<CombatCharacter>();
            foreach (Dictionary<int, CombatCharacter> team in state.teams.Values) order.AddRange(team.Values);
            return order;
        }

        Dictionary<byte, object> StateEvent()
        {
            return new Dictionary<byte, object> { { (byte)EventParameterCode.CombatState, World.Combat.ToByteArray() } };
        }

        Dictionary<byte, object> BattleLoadingComplete(Dictionary<byte, object> request)
        {
            if (World.Combat == null) return Error("No battle");
            Dictionary<byte, object> start = StateEvent();
            start[(byte)EventParameterCode.CombatCharID] = World.CombatPlayerID;
            PushEvent(EventCode.StartCombat, start);
            return null;
        }

        Dictionary<byte, object> GetCombatState(Dictionary<byte, object> request)
        {
            if (World.Combat == null) return Error("No battle");
            return new Dictionary<byte, object>
            {
                { (byte)ResponseParameterCode.CombatCharacterID, World.CombatPlayerID },
                { (byte)ResponseParameterCode.CombatState, World.Combat.ToByteArray() },
            };
        }

        Dictionary<byte, object> SelectOpponent(Dictionary<byte, object> request)
        {
            SelectOpponentInfo select = SelectOpponentInfo.FromByteArray((byte[])request[(byte)ParameterCode.MATCH_OPPONENT_INFO]);
            CombatCharacter offender = World.Combat.GetCharacterByID(select.offenderID);
            offender.currentEnemyID = select.selectResult;
            select.possibleOpponents = TurnOrder(World.Combat).FindAll(cc => cc.teamId != offender.teamId && cc.Live).ConvertAll(cc => cc.ID);
            PushEvent(EventCode.OnSelectOpponent, new Dictionary<byte, object> { { (byte)EventParameterCode.SelectOpponentInfo, select.ToByteArray() } });
            return null;
        }

        Dictionary<byte, object> Turn(Dictionary<byte, object> request)
        {
            PlayerTurn turn = PlayerTurn.FromByteArray((byte[])request[(byte)ParameterCode.MATCH_TURN_INFO]);
            if (World.Combat == null || World.Combat.GetOffender() == null || World.Combat.GetOffender().ID != turn.playerID) return Error("Not this player's turn");
            PlayTurn(World.Combat.GetOffender());
            return null;
        }

        /// <summary>
        /// The offender hits its current enemy with the damage its CombatCharacter computed; the next
        /// living fighter in turn order offends. The world's opponent ends its turn at once the same way.
        /// </summary>
        void PlayTurn(CombatCharacter offender)
        {
            CombatStateInfo state = World.Combat;
            CombatCharacter defender = state.GetCharacterByID(offender.currentEnemyID);
            defender.OnDamage(offender.dmg);
            TurnResult result = new TurnResult
            {
                offense = new PlayerTurn { playerID = offender.ID, aimID = defender.ID },
                data = new TurnResult.TurnData
                {
                    offenderResult = new PlayerTurnResult { resultType = PlayerTurnResult.ResultType.HIT },
                    defenderResult = new PlayerTurnResult { resultType = PlayerTurnResult.ResultType.HIT },
                    finalResult = PlayerTurnResult.ResultType.HIT,
                },
                couldBeLastTurn = !defender.Live,
            };

            List<CombatCharacter> order = TurnOrder(state);
            CombatCharacter next = offender;
            do next = order[(order.IndexOf(next) + 1) % order.Count]; while (!next.Live);
            offender.phase = CombatCharacter.Phase.WAIT;
            next.phase = CombatCharacter.Phase.OFFENSE;
            if (!state.GetCharacterByID(next.currentEnemyID).Live)
            {
                CombatCharacter enemy = order.Find(cc => cc.teamId != next.teamId && cc.Live);
                if (enemy != null) next.currentEnemyID = enemy.ID;
            }

            Dictionary<byte, object> turnResult = StateEvent();
            turnResult[(byte)EventParameterCode.TurnResult] = result.ToByteArray();
            PushEvent(EventCode.OnTurnResult, turnResult);

            if (order.TrueForAll(cc => cc.teamId == next.teamId || !cc.Live))
            {
                EndCombat(next.teamId);
                return;
            }
            PushEvent(EventCode.OnNextTurn, StateEvent());
            if (next.ID != World.CombatPlayerID) PlayTurn(next);
        }

        /// <summary>The battle is over: the player wins or loses, with no reward.</summary>
        void EndCombat(int winTeamID)
        {
            bool won = World.Combat.GetCharacterByID(World.CombatPlayerID).teamId == winTeamID;
            CombatResult result = new CombatResult { result = won ? CombatResult.Result.WIN : CombatResult.Result.LOSE, winTeamID = winTeamID };
            World.Combat = null;
            World.Party = null;
            World.Match = null;
            PushEvent(EventCode.OnCombatEnd, new Dictionary<byte, object> { { (byte)EventParameterCode.CombatResult, result.ToByteArray() } });
        }

        /// <summary>A used special leaves the hand; the move is shown to the client as done.</summary>
        Dictionary<byte, object> UseSpecialMove(Dictionary<byte, object> request)
        {
            UseMove move = UseMove.FromByteArray((byte[])request[(byte)ParameterCode.MATCH_MOVE_INFO]);
            CombatCharacter owner = World.Combat.GetCharacterByID(move.owner);
            SMBase sm = owner.GetHandMoveByUID(move.moveID);
            if (sm == null) return new Dictionary<byte, object> { { (byte)ResponseParameterCode.BoolData, false } };
            owner.RemoveSpecial(move.moveID);
            move.result = true;
            move.type = sm.type;
            move.level = sm.lvl.lvl;
            Dictionary<byte, object> used = StateEvent();
            used[(byte)EventParameterCode.UseMove] = move.ToByteArray();
            PushEvent(EventCode.OnUseSpecialMove, used);
            return new Dictionary<byte, object> { { (byte)ResponseParameterCode.BoolData, true } };
        }

        /// <summary>A consumable the fighter carries is used up: it leaves the fighter and, for the player, the profile's active ones.</summary>
        Dictionary<byte, object> UseConsumable(Dictionary<byte, object> request)
        {
            UseMove move = UseMove.FromByteArray((byte[])request[(byte)ParameterCode.MATCH_MOVE_INFO]);
            CombatCharacter owner = World.Combat.GetCharacterByID(move.owner);
            move.result = owner.RemoveConsumable(move.moveID);
            if (move.result && owner.ID == World.CombatPlayerID) World.Profile.ActiveConsumables.Remove(move.moveID);
            Dictionary<byte, object> used = StateEvent();
            used[(byte)EventParameterCode.UseMove] = move.ToByteArray();
            PushEvent(EventCode.OnUseConsumable, used);
            return new Dictionary<byte, object> { { (byte)ResponseParameterCode.BoolData, move.result } };
        }

        /// <summary>The sticker is shown to the battle as the player's chat message.</summary>
        Dictionary<byte, object> SendSticker(Dictionary<byte, object> request)
        {
            PushEvent(EventCode.SendSticker, new Dictionary<byte, object>
            {
                { (byte)EventParameterCode.CombatCharID, World.CombatPlayerID },
                { (byte)EventParameterCode.StickerType, request[(byte)ParameterCode.MATCH_STICKER_INFO].ToString() },
            });
            return null;
        }

        Dictionary<byte, object> GetUserProfile(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object> { { (byte)ParameterCode.USER_PROFILE, World.Profile.ToByteArray() } };
        }
    }
}
