using System;
using System.Collections.Generic;
using GameServer;
using TypeDefs.Codes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NordeRen.Tests
{
    public class TutorialAndPlatformTests
    {
        static string Scene { get { return SceneManager.GetActiveScene().name; } }

        [Fact]
        public void TutorialProbe()
        {
            StandInServer server = Boot.Prepare();
            server.World.Profile.TutorialIsDone = false;
            Boot.Launch();
            Assert.True(Boot.Until(() => TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress));
            Boot.Steps(20);
            Console.WriteLine("SCENE " + Scene + " steps " + server.RequestsOf(OperationCode.GetTutorialStep).Count + " step " + TutorialManager.Instance.CurrentStep);
            VServer.Instance.OPS.SendChooseCharacterResponse("ACIDBURN", (response, error) =>
            {
                NordeRen.Instance.User.Profile.ActiveCharID = "ACIDBURN";
                NordeRen.Instance.User.UpdateMyCollection(TypeDefs.Character.CharactersCollection.FromByteArray((byte[])response.Parameters[21]));
                TutorialManager.Instance.GetStep(1);
            });
            Boot.Until(() => Scene == "Combat");
            Boot.Steps(30);
            Console.WriteLine("SCENE " + Scene + " steps " + server.RequestsOf(OperationCode.GetTutorialStep).Count + " step " + TutorialManager.Instance.CurrentStep);
        }
    }
}
