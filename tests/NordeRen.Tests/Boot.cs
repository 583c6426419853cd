using System;
using System.IO;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NordeRen.Tests
{
    /// <summary>Starts the program the way the example does, with the game server stand-in, and steps its frames.</summary>
    public static class Boot
    {
        public const float FRAME = 0.1f;

        /// <summary>A clean engine, a fresh data folder (unless one is given) and a new stand-in world.</summary>
        public static StandInServer Prepare(string dataDir = null)
        {
            EngineLoop.Reset();
            Application.quitRequested = false;
            dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "nr-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("NORDEREN_DATA", dataDir);
            return StandInServer.Install();
        }

        /// <summary>The example's Loading scene object; the program's own boot runs from here.</summary>
        public static NordeRen Launch()
        {
            return Example.Program.LoadingScene();
        }

        /// <summary>Prepare, launch, and step until the Main scene is loaded and the inventory arrived.</summary>
        public static StandInServer ToMain(StandInServer server = null)
        {
            server = server ?? Prepare();
            Launch();
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "Main" && NordeRen.Instance.User != null), "Main scene not reached");
            Steps(20);
            return server;
        }

        public static bool Until(Func<bool> done, float maxSeconds = 60f)
        {
            for (float t = 0; t < maxSeconds; t += FRAME)
            {
                if (done()) return true;
                EngineLoop.Step(FRAME);
            }
            return done();
        }

        public static void Steps(int frames)
        {
            for (int i = 0; i < frames; i++) EngineLoop.Step(FRAME);
        }

        /// <summary>Runs action with the Facebook stand-in signing in as account; afterwards no account is named and nobody is signed in.</summary>
        public static void WithFacebookAccount(string account, Action action)
        {
            Environment.SetEnvironmentVariable("NORDEREN_FB_ACCOUNT", account);
            try { action(); }
            finally
            {
                Environment.SetEnvironmentVariable("NORDEREN_FB_ACCOUNT", null);
                Facebook.Unity.FB.LogOut();
            }
        }

        /// <summary>What an action (and the frames it steps) wrote to the console: the engine's log, e.g. which panel the client tried to open.</summary>
        public static string Logged(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }
    }
}
