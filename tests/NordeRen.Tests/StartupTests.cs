/*
 * Drives the game client against a StandInServer through its startup and checks which requests it
 * sends and which scene it ends in. Boot.ToMain boots the client all the way to the Main scene.
 * Other tests first get the server from Boot.Prepare and change its version, its availability or a
 * handler. They then call Boot.Launch and step frames, so the client meets the changed server from
 * its very first request. The assertions read the server's recorded requests by operation code,
 * and the name of the active scene.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using TypeDefs.Codes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NordeRen.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartReachesMainWithTheStandInsProfileAndConfigs()
        {
            // ToMain returns the server the client reached Main against, so its World holds the
            // profile and configs that were served.
            StandInServer server = Boot.ToMain();

            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.Equal(server.World.Profile.ID, NordeRen.Instance.User.Profile.ID);
            Assert.Equal(server.World.Profile.Name, NordeRen.Instance.User.Profile.Name);
            Assert.NotNull(VConfigs.Instance.GetClansGeneralInfo());
            // GET_CONFIG goes out under TypeDefs' operation number with CONFIG_NAME, and the reply is read from keys 9 and 10.
            Assert.Equal(server.World.Configs.Keys.OrderBy(k => k), server.RequestsOf(OperationCode.GetConfig).Select(r => (string)r[(byte)ParameterCode.CONFIG_NAME]).OrderBy(k => k));
            // Each config the server holds is expected on disk under the persistent data path,
            // named after the config with a .vrssconfig extension, byte for byte equal to what was
            // served.
            string data = Application.persistentDataPath;
            foreach (string name in server.World.Configs.Keys)
            {
                Assert.Equal(server.World.Configs[name], File.ReadAllBytes(Path.Combine(data, name + ".vrssconfig")));
            }
            // A full start fetches the inventory exactly once.
            Assert.Single(server.RequestsOf(OperationCode.GetInventory));
        }

        [Fact]
        public void SecondStartLogsInWithTheSavedIdAndDownloadsNothing()
        {
            StandInServer first = Boot.ToMain();
            string data = Application.persistentDataPath;

            // The second boot gets the data path of the first, so the files saved by the first
            // start are there when it runs.
            StandInServer second = Boot.ToMain(Boot.Prepare(data));

            Assert.Empty(second.RequestsOf(OperationCode.GetConfig));
            // Convert.ToInt64 compares the sent id as a long, whatever numeric type it was boxed
            // as.
            Assert.Equal(first.World.Profile.ID, Convert.ToInt64(second.RequestsOf(OperationCode.Login)[0][(byte)ParameterCode.USER_ID]));
        }

        [Fact]
        public void AnOldVersionNeverLogsIn()
        {
            StandInServer server = Boot.Prepare();
            // A server version one above the client's VERSION_CODE: the client must still ask for
            // the version code, then stop before asking for server info.
            server.VersionCode = TypeDefs.Utils.Constants.VERSION_CODE + 1;
            Boot.Launch();
            Boot.Steps(200);

            Assert.NotEmpty(server.RequestsOf(OperationCode.GetClientVersionCode));
            Assert.Empty(server.RequestsOf(OperationCode.GetGameServerInfo));
            Assert.Empty(server.RequestsOf(OperationCode.Login));
        }

        [Fact]
        public void NoAvailableServerNeverLogsIn()
        {
            StandInServer server = Boot.Prepare();
            server.ServersAvailable = false;
            Boot.Launch();
            Boot.Steps(200);

            Assert.Single(server.RequestsOf(OperationCode.GetGameServerInfo));
            Assert.Empty(server.RequestsOf(OperationCode.Login));
            // After one server-info request the client stays in Loading, so it sends no retry
            // within these 200 frames.
            Assert.Equal("Loading", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AFailedConfigRequestStillReachesMainAfterARestart()
        {
            StandInServer server = Boot.Prepare();
            var getConfig = server.Handlers[OperationCode.GetConfig];
            // The replacement handler restores the original before it replies with an error, so
            // only the first GET_CONFIG fails and the restarted client gets normal replies.
            server.Handlers[OperationCode.GetConfig] = request => { server.Handlers[OperationCode.GetConfig] = getConfig; return StandInServer.Error("busy"); };
            Boot.Launch();
            Boot.Steps(50);
            // Requests are counted before the restart, so the checks below see only what the
            // restarted client sent.
            int before = server.Requests.Count;

            NordeRen.Instance.Restart();
            Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Main" && NordeRen.Instance.User != null), "Main scene not reached");
            Boot.Steps(20);
            foreach (OperationCode followUp in new[] { OperationCode.GetActiveStory, OperationCode.GetAvailableSales, OperationCode.GetInventory })
            {
                // Each follow-up must appear exactly once after the restart, with no duplicate
                // left over from the failed first run.
                Assert.Single(server.Requests.Skip(before), r => r.Code == followUp);
            }
        }

        [Fact]
        public void ADisconnectRestartsThroughTheReloadingScene()
        {
            StandInServer server = Boot.ToMain();
            int logins = server.RequestsOf(OperationCode.Login).Count;

            server.DropConnection();
            Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Reloading"));
            Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Main"));
            // The reconnect must add exactly one login.
            Assert.Equal(logins + 1, server.RequestsOf(OperationCode.Login).Count);
        }
    }
}
