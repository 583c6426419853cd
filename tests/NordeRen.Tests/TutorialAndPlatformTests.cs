using System;
using System.Collections.Generic;
using GameServer;
using TypeDefs.Character;
using TypeDefs.Codes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NordeRen.Tests
{
    public class TutorialAndPlatformTests
    {
        static string Scene { get { return SceneManager.GetActiveScene().name; } }
        static TutorialManager Tutor { get { return TutorialManager.Instance; } }

        /// <summary>The Combat scene's hand-placed canvas with its CombatUI and history panel (the scene is not written).</summary>
        static void PlaceCombatCanvas()
        {
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name != "Combat") return;
                GameObject canvas = new GameObject("OverlayCanvas") { tag = "OverlayCanvas" };
                canvas.AddComponent<Canvas>();
                GameObject ui = new GameObject("CombatUI");
                ui.transform.SetParent(canvas.transform);
                GameObject history = new GameObject("HistoryPanel");
                history.AddComponent<Animator>();
                ui.AddComponent<CombatUI>().historyPanel = history.AddComponent<HistoryPanel>();
            };
        }

        /// <summary>A new player (TutorialIsDone false) from the start to the character choice.</summary>
        static StandInServer StartAsNewPlayer()
        {
            StandInServer server = Boot.Prepare();
            server.World.Profile.TutorialIsDone = false;
            PlaceCombatCanvas();
            Boot.Launch();
            Assert.True(Boot.Until(() => TutorialManager.Exist && Tutor.TutorialIsInProgress));
            return server;
        }

        /// <summary>What ChooseFigurePanel does with the Choose button (its prefab is not written).</summary>
        static void ChooseCharacter(string uid)
        {
            VServer.Instance.OPS.SendChooseCharacterResponse(uid, (response, error) =>
            {
                if (error || !response.Parameters.ContainsKey(21)) return;
                NordeRen.Instance.User.Profile.ActiveCharID = uid;
                NordeRen.Instance.User.UpdateMyCollection(CharactersCollection.FromByteArray((byte[])response.Parameters[21]));
                Tutor.GetStep(1);
            });
        }

        [Fact]
        public void ANewPlayerTakesTheTutorialFromTheStartToTheFirstScriptedFight()
        {
            StandInServer server = StartAsNewPlayer();

            // Step 0 at login, then the tutorial instead of the Main scene.
            Assert.Equal(0, (int)server.RequestsOf(OperationCode.GetTutorialStep)[0][(byte)ParameterCode.TUTORIAL_STEP_NUM]);
            Assert.Equal(TutorialManager.TutorialStep.CHOOSING_CHARACTER, Tutor.CurrentStep);
            Assert.Equal("TUT_COMBAT_1", Tutor.TutorInfo.combatsData[0].UID);
            Boot.Steps(30);
            Assert.Equal("Loading", Scene);

            ChooseCharacter(Seed.CHARACTERS[1]);
            Assert.True(Boot.Until(() => Scene == "Combat"));

            Assert.Equal(Seed.CHARACTERS[1], server.World.Profile.ActiveCharID);
            Assert.Equal(Seed.CHARACTERS[1], NordeRen.Instance.User.Profile.ActiveCharID);
            Assert.Equal(1, (int)server.RequestsOf(OperationCode.GetTutorialStep)[1][(byte)ParameterCode.TUTORIAL_STEP_NUM]);
            Assert.Equal(StandInServer.OPPONENT_ID, NordeRen.Instance.MM.MatchInfo.teams[2][0].pInfo.userID);
            Assert.Equal(TutorialManager.TutorialStep.START_COMBAT, Tutor.CurrentStep);
            Assert.False(Tutor.IsSecondBattle());
            Assert.True(Tutor.TutorialIsInProgress);
        }

        [Fact]
        public void TheSecondScriptedFightAndStepFourGiveTheCollectionProfileAndPrize()
        {
            StandInServer server = StartAsNewPlayer();
            ChooseCharacter(Seed.CHARACTERS[1]);
            Assert.True(Boot.Until(() => Scene == "Combat"));
            long gold = NordeRen.Instance.User.Inventory.GetResCount(TypeDefs.Resources.ResType.GOLD);

            // After the first fight: Main's step request, the second search, then Main's step request again
            // (the tutorial's Main part is built from prefabs that are not written).
            Tutor.GetStep(2);
            Boot.Steps(5);
            Tutor.StartSecondCombat();
            Boot.Steps(5);
            Assert.True(Tutor.IsSecondBattle());
            Assert.Equal(27, Tutor.TutorLastStep);
            Assert.False(NordeRen.Instance.User.Profile.TutorialIsDone);

            Tutor.GetStep(4);
            Assert.True(Boot.Until(() => NordeRen.Instance.User.Profile.TutorialIsDone));
            Boot.Steps(5);

            Assert.True(server.World.Profile.TutorialIsDone);
            Assert.Equal(gold + 100, NordeRen.Instance.User.Inventory.GetResCount(TypeDefs.Resources.ResType.GOLD));
            Assert.Equal(Seed.CHARACTERS[1], NordeRen.Instance.User.Profile.ActiveCharID);
            Assert.NotNull(NordeRen.Instance.User.Characters.Get(Seed.CHARACTERS[1]));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, server.RequestsOf(OperationCode.GetTutorialStep).ConvertAll(r => (int)r[(byte)ParameterCode.TUTORIAL_STEP_NUM]));
        }
    }
}
