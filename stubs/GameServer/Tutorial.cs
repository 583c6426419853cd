// Plain stand-in for the game's server (not a rebuild: no game rules): the tutorial's steps, its starting character and its two scripted fights.
using System.Collections.Generic;
using TypeDefs.Codes;
using TypeDefs.Combat;
using TypeDefs.General;
using TypeDefs.General.Matchmaking;
using TypeDefs.Tutorial;

namespace GameServer
{
    public partial class StandInServer
    {
        partial void AddTutorialHandlers()
        {
            Handlers[OperationCode.GetTutorialStep] = GetTutorialStep;
            Handlers[OperationCode.ChooseCharacter] = ChooseCharacter;
        }

        /// <summary>
        /// Step 0: the starting characters; steps 1 and 3: the scripted fight starts (MatchFound after the reply);
        /// step 4: the tutorial is done and its prize given. Other steps answer nothing.
        /// </summary>
        Dictionary<byte, object> GetTutorialStep(Dictionary<byte, object> request)
        {
            int step = (int)request[(byte)ParameterCode.TUTORIAL_STEP_NUM];
            TutorialInfo info = Seed.Tutorial();
            switch (step)
            {
                case 0:
                    return new Dictionary<byte, object> { { 12, string.Join(",", info.availableCharacters) } };
                case 1:
                case 3:
                    World.Party = new PartyInfo(ArenaProperties.CombatType.PVP, ArenaProperties.CombatSubType.NONE, 1);
                    World.Match = null;
                    PushMatchFound();
                    return null;
                case 4:
                    World.Profile.TutorialIsDone = true;
                    World.Profile.Inventory.AddRess(info.tutEndPrize.ress);
                    return new Dictionary<byte, object>
                    {
                        { 11, true },
                        { (byte)ResponseParameterCode.CharactersCollection, World.Characters.ToByteArray() },
                        { 17, World.Profile.ToByteArray() },
                        { (byte)ResponseParameterCode.Reward, info.tutEndPrize.ToByteArray() },
                    };
            }
            return null;
        }

        /// <summary>The chosen starting character becomes the active one.</summary>
        Dictionary<byte, object> ChooseCharacter(Dictionary<byte, object> request)
        {
            string uid = (string)request[(byte)ParameterCode.CHARACTER_ID];
            if (World.Characters.Get(uid) == null)
            {
                return Error("Unknown character: " + uid);
            }
            World.Profile.ActiveCharID = uid;
            return new Dictionary<byte, object> { { 21, World.Characters.ToByteArray() } };
        }
    }
}
