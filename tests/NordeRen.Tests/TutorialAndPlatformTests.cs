/*
 * Drives the whole game client through Boot against a StandInServer to check the new-player
 * tutorial, the notifications set on pause, the first-run language choice, the rate-us prompt,
 * in-app links and the screenshot button. Each test prepares a server or goes straight to Main,
 * then advances frames with Boot.Steps or polls with Boot.Until. Results are read from the
 * server's recorded requests and from client singletons such as NordeRen.Instance,
 * TutorialManager.Instance and VLocale.Instance. Where a platform call has no visible effect,
 * Boot.Logged captures its log text: notification ids and delays, opened URLs and requested
 * panels. StartAsNewPlayer changes the profile and registers the scene hook before Boot.Launch, so
 * both are in place when the tutorial begins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using GameServer;
using TypeDefs.Character;
using TypeDefs.Codes;
using TypeDefs.General;
using TypeDefs.Utils.Config;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ClanEventType = TypeDefs.Clans.ClanData.ClanEventData.EventType;

namespace NordeRen.Tests
{
    public class TutorialAndPlatformTests
    {
        /// <summary>
        /// Read again on each access, so a Boot.Until predicate sees each scene change as it
        /// happens.
        /// </summary>
        static string Scene { get { return SceneManager.GetActiveScene().name; } }
        /// <summary>
        /// Not cached, so after a reload the tests use whatever TutorialManager instance is
        /// current.
        /// </summary>
        static TutorialManager Tutor { get { return TutorialManager.Instance; } }

        /// <summary>The Combat scene's hand-placed canvas with its CombatUI and history panel (the scene is not written).</summary>
        static void PlaceCombatCanvas()
        {
            // The handler is added and never removed. It runs on every later load of a scene named
            // Combat in the process, including the second scripted fight.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name != "Combat") return;
                GameObject canvas = new GameObject("OverlayCanvas") { tag = "OverlayCanvas" };
                canvas.AddComponent<Canvas>();
                GameObject ui = new GameObject("CombatUI");
                ui.transform.SetParent(canvas.transform);
                GameObject history = new GameObject("HistoryPanel");
                history.AddComponent<Animator>();
                // The HistoryPanel shares its object with an Animator, and CombatUI reaches it
                // through its historyPanel field.
                ui.AddComponent<CombatUI>().historyPanel = history.AddComponent<HistoryPanel>();
            };
        }

        /// <summary>A new player (TutorialIsDone false) from the start to the character choice.</summary>
        static StandInServer StartAsNewPlayer()
        {
            // Prepare returns the server before the client starts, so the profile can be changed
            // before the login reads it.
            StandInServer server = Boot.Prepare();
            server.World.Profile.TutorialIsDone = false;
            PlaceCombatCanvas();
            Boot.Launch();
            // Until polls frames until the predicate holds. Asserting its result makes a timeout
            // fail here rather than at a later check.
            Assert.True(Boot.Until(() => TutorialManager.Exist && Tutor.TutorialIsInProgress));
            return server;
        }

        /// <summary>What ChooseFigurePanel does with the Choose button (its prefab is not written).</summary>
        static void ChooseCharacter(string uid)
        {
            // Sends the choice, then on success does three things: records the active character,
            // replaces the collection from parameter 21 and asks for tutorial step 1.
            VServer.Instance.OPS.SendChooseCharacterResponse(uid, (response, error) =>
            {
                // An error, or a reply without parameter 21, changes nothing and requests no step,
                // so the Combat scene is never reached.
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
            // Thirty frames pass with no choice made, and the client is still in Loading, waiting
            // for the character.
            Boot.Steps(30);
            Assert.Equal("Loading", Scene);

            ChooseCharacter(Seed.CHARACTERS[1]);
            Assert.True(Boot.Until(() => Scene == "Combat"));

            Assert.Equal(Seed.CHARACTERS[1], server.World.Profile.ActiveCharID);
            Assert.Equal(Seed.CHARACTERS[1], NordeRen.Instance.User.Profile.ActiveCharID);
            // The second step request carries 1, which comes from GetStep(1) in ChooseCharacter.
            Assert.Equal(1, (int)server.RequestsOf(OperationCode.GetTutorialStep)[1][(byte)ParameterCode.TUTORIAL_STEP_NUM]);
            // Team 2's first member must be the server's fixed opponent, which marks this as the
            // tutorial's first fight.
            Assert.Equal(StandInServer.OPPONENT_ID, NordeRen.Instance.MM.MatchInfo.teams[2][0].pInfo.userID);
            Assert.Equal(TutorialManager.TutorialStep.START_COMBAT, Tutor.CurrentStep);
            Assert.False(Tutor.IsSecondBattle());
            Assert.True(Tutor.TutorialIsInProgress);
        }

        [Fact]
        public void ARefusedChoiceFromTheChooseButtonRestartsBackIntoTheChoice()
        {
            StandInServer server = StartAsNewPlayer();
            // Replacing the handler makes every ChooseCharacter request come back as an error.
            server.Handlers[OperationCode.ChooseCharacter] = request => StandInServer.Error("refused");
            // The login count is taken before the click, so a larger count later proves the client
            // logged in again.
            int logins = server.RequestsOf(OperationCode.Login).Count;
            ChooseFigurePanel panel = new GameObject("ChooseFigurePanel").AddComponent<ChooseFigurePanel>();
            // Wire fills the panel's references, including the characterCircle used on the next
            // lines.
            StoryJobsTests.Wire(panel, 2);
            panel.characterCircle.gameObject.AddComponent<CollectionCharRotation>();
            panel.characterCircle.gameObject.AddComponent<MenuCharRotation>();
            panel.OnChooseButtonClick();
            // After the refusal the client is expected to log in again and return to the tutorial
            // at the character choice.
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.Login).Count > logins && TutorialManager.Exist && Tutor.TutorialIsInProgress));
            Assert.Equal(TutorialManager.TutorialStep.CHOOSING_CHARACTER, Tutor.CurrentStep);
            Assert.Equal("Reloading", Scene);
        }

        [Fact]
        public void TheSecondScriptedFightAndStepFourGiveTheCollectionProfileAndPrize()
        {
            StandInServer server = StartAsNewPlayer();
            ChooseCharacter(Seed.CHARACTERS[1]);
            Assert.True(Boot.Until(() => Scene == "Combat"));
            // Gold is read once the first fight has loaded, so the reward checked later is
            // measured against this amount.
            long gold = NordeRen.Instance.User.Inventory.GetResCount(TypeDefs.Resources.ResType.GOLD);

            // After the first fight: Main's step request, the second search, then Main's step request again
            // (the tutorial's Main part is built from prefabs that are not written).
            Tutor.GetStep(2);
            // Five frames let the step request complete before the second search starts.
            Boot.Steps(5);
            Tutor.StartSecondCombat();
            Boot.Steps(5);
            Assert.True(Tutor.IsSecondBattle());
            Assert.Equal(27, Tutor.TutorLastStep);
            Assert.False(NordeRen.Instance.User.Profile.TutorialIsDone);

            Tutor.GetStep(4);
            // Step 4 finishes the tutorial. Until waits for the client's flag, and the five frames
            // that follow give the server's side time to settle.
            Assert.True(Boot.Until(() => NordeRen.Instance.User.Profile.TutorialIsDone));
            Boot.Steps(5);

            Assert.True(server.World.Profile.TutorialIsDone);
            // Finishing adds exactly 100 gold to the amount read after the first fight.
            Assert.Equal(gold + 100, NordeRen.Instance.User.Inventory.GetResCount(TypeDefs.Resources.ResType.GOLD));
            Assert.Equal(Seed.CHARACTERS[1], NordeRen.Instance.User.Profile.ActiveCharID);
            Assert.NotNull(NordeRen.Instance.User.Characters.Get(Seed.CHARACTERS[1]));
            // ConvertAll pulls out each request's step number. The server must have seen exactly
            // 0, 1, 2, 3 and 4, in that order.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, server.RequestsOf(OperationCode.GetTutorialStep).ConvertAll(r => (int)r[(byte)ParameterCode.TUTORIAL_STEP_NUM]));
        }

        /// <summary>The notifications handed to the device on pause: id to the time they are set for.</summary>
        static Dictionary<NotificationType, DateTime> ScheduledOnPause()
        {
            // now is taken before the pause, so each delay is added to a slightly earlier time
            // than the controller used. Near and InRange allow for this.
            DateTime now = DateTime.Now;
            string log = Boot.Logged(() => EngineLoop.Pause(true));
            Dictionary<NotificationType, DateTime> set = new Dictionary<NotificationType, DateTime>();
            // Each match gives a notification id and a delay in seconds, which may be negative. If
            // an id repeats, the last delay wins.
            foreach (Match m in Regex.Matches(log, @"AndroidLocalNotification Set id=(\d+) delaySec=(-?\d+)"))
            {
                set[(NotificationType)int.Parse(m.Groups[1].Value)] = now.AddSeconds(long.Parse(m.Groups[2].Value));
            }
            // Unpausing resumes the game, and the later check that the chest reminder is gone
            // depends on this resume.
            EngineLoop.Pause(false);
            return set;
        }

        static void Near(DateTime expected, DateTime actual)
        {
            // The two times may differ by less than 3 seconds either way, and both appear in the
            // failure message.
            Assert.True(Math.Abs((expected - actual).TotalSeconds) < 3, expected + " != " + actual);
        }

        [Fact]
        public void NotificationsAreSetOnPauseAtTheirTimesInsideTheDayWindow()
        {
            Boot.ToMain();
            LocalNotificationController notifications = NordeRen.Instance.Notifications;
            // Two days ahead, so every clan event time used below lies in the future.
            DateTime day = DateTime.Today.AddDays(2);

            DateTime start = DateTime.Now;
            // Only the 600-second free chest is expected: the paid chest and the -1 call leave no
            // PAID_CHEST entry and don't move FREE_CHEST.
            notifications.AddChestNotification(600, true);
            notifications.AddChestNotification(900, false);
            notifications.AddChestNotification(-1, false);
            notifications.AddClanEventNotification(day.AddHours(18.5), ClanEventType.CLAN_WAR_INPROGRESS);   // no clan: none
            Dictionary<NotificationType, DateTime> set = ScheduledOnPause();

            // The countdown starts 72 hours from start, and its time may be pushed up to 13 hours
            // later so it falls between 11:00 and 22:00.
            DateTime countdown = start.AddHours(72);
            // The device gets whole seconds from now: a second either way.
            Assert.InRange(set[NotificationType.COUNTDOWN].TimeOfDay, new TimeSpan(10, 59, 58), new TimeSpan(22, 0, 2));
            Assert.InRange((set[NotificationType.COUNTDOWN] - countdown).TotalHours, -0.01, 13.01);
            Near(DateTime.Today.AddDays(1).AddHours(11), set[NotificationType.NEW_MISSIONS]);
            Near(start.AddSeconds(600), set[NotificationType.FREE_CHEST]);
            Assert.False(set.ContainsKey(NotificationType.PAID_CHEST));
            Assert.False(set.ContainsKey(NotificationType.CLAN_EVENT));

            // In a clan: the event's day at 16:00, or the next day's when the event starts after 16h.
            NordeRen.Instance.User.Profile.clanUID = 7;
            notifications.AddClanEventNotification(day.AddHours(18.5), ClanEventType.CLAN_WAR_INPROGRESS);
            // The event at 18:30 is after 16:00, so the reminder moves to the next day at 16:00.
            Near(day.AddDays(1).AddHours(16), ScheduledOnPause()[NotificationType.CLAN_EVENT]);
            notifications.AddClanEventNotification(day.AddHours(9), ClanEventType.CHEST_EVENT_IN_PROGRESS);
            set = ScheduledOnPause();
            // The event at 09:00 is before 16:00, so the reminder stays on the same day at 16:00.
            Near(day.AddHours(16), set[NotificationType.CLAN_EVENT]);
            // The resume (Init) started the table again: the chest reminder is gone.
            Assert.False(set.ContainsKey(NotificationType.FREE_CHEST));
        }

        [Fact]
        public void TheFirstRunTakesTheDeviceLanguageAndLaterRunsTheSavedOne()
        {
            // The thread's UI culture is saved here and restored in finally, so the Russian
            // setting doesn't carry into other tests.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
                StandInServer server = Boot.Prepare();
                string data = Application.persistentDataPath;
                // Before any locale config is downloaded, OfflineLocale's text 0 follows the
                // device culture.
                Assert.Equal("Загрузка", OfflineLocale.GetText(0));   // before any locale file
                Locale ru = new Locale(new List<LocaleEntry>(), Locale.Lang.RU);
                ru.entries["SID_OK"] = "Хорошо";
                ru.entries["SID_HELLO"] = "Привет|Здравствуй";
                byte[] bytes = ru.ToByteArray();
                server.World.Configs[ConfigNames.LOCALE + Locale.Lang.RU] = bytes;
                // The locale bytes are served under LOCALE plus RU, with their MD5 hash listed
                // beside them in the config hashes.
                server.World.ConfigMD5.AddMD5(ConfigNames.LOCALE + Locale.Lang.RU, MD5.HashData(bytes));
                Boot.ToMain(server);

                Assert.Equal(Locale.Lang.RU, VConfigs.Instance.Lang);
                Assert.Equal(Locale.Lang.RU, VLocale.Instance.CurrentLang);
                Assert.Equal("Хорошо", VLocale.Instance.Text("SID_OK"));
                // A key with no entry comes back unchanged.
                Assert.Equal("SID_NONE", VLocale.Instance.Text("SID_NONE"));
                GameObject label = new GameObject("Label");
                label.AddComponent<Text>().text = "SID_OK";
                label.AddComponent<LocaleString>();
                GameObject multi = new GameObject("Multi");
                multi.AddComponent<Text>().text = "SID_HELLO";
                multi.AddComponent<LocaleMultiString>();
                // One frame lets LocaleString and LocaleMultiString replace the key in their Text
                // components.
                Boot.Steps(1);
                Assert.Equal("Хорошо", label.GetComponent<Text>().text);
                // The multi entry holds two parts split by '|', and either part is accepted.
                Assert.Contains(multi.GetComponent<Text>().text, new[] { "Привет", "Здравствуй" });

                // The saved language wins over the device's.
                PlayerPrefs.SetInt("LANG", (int)Locale.Lang.EN);
                PlayerPrefs.Save();
                // Passing the first run's persistentDataPath keeps the second run on the same
                // saved data, including the LANG preference.
                Boot.ToMain(Boot.Prepare(data));
                Assert.Equal(Locale.Lang.EN, VLocale.Instance.CurrentLang);
                Assert.Equal("OK", VLocale.Instance.Text("SID_OK"));
                Assert.Equal("Loading", OfflineLocale.GetText(0));
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void RateUsIsAskedInLeagueOneUntilRatedAndTheFifthStarOpensTheStore()
        {
            Boot.ToMain();
            // Builds a fresh MainPage, runs one frame and returns the log, so each call checks
            // again whether the panel is asked for.
            Func<string> page = () => Boot.Logged(() => { new GameObject("MainPage").AddComponent<MainPage>(); Boot.Steps(1); });

            Assert.Contains("RateUsPanel", page());   // the panel is asked for (its prefab is not written)
            // League 2 gets no prompt. League 1 is restored afterwards for the rest of the test.
            NordeRen.Instance.User.Profile.LeagueUID = 2;
            Assert.DoesNotContain("RateUsPanel", page());
            NordeRen.Instance.User.Profile.LeagueUID = 1;

            // The panel as its prefab wires it: five stars, OK.
            RateUsPanel panel = new GameObject("RateUsPanel").AddComponent<RateUsPanel>();
            panel.starContainer = new GameObject("Stars").transform;
            panel.starPrefab = new GameObject("Star");
            panel.starPrefab.AddComponent<Image>();
            panel.starPrefab.AddComponent<Button>();
            panel.okButton = new GameObject("OK").AddComponent<Button>();
            // Init builds the stars under starContainer from starPrefab, so child 4 is the fifth
            // star.
            panel.Init();
            panel.starContainer.GetChild(4).GetComponent<Button>().onClick.Invoke();
            // OK after five stars opens the store page and sets RatedApp to 1, after which
            // MainPage stops asking.
            string log = Boot.Logged(() => panel.okButton.onClick.Invoke());

            Assert.Contains("Application.OpenURL: market://details?id=", log);
            Assert.Equal(1, VConfigs.Instance.RatedApp);
            Assert.DoesNotContain("RateUsPanel", page());

            // Links open in the in-app browser on the phone; the quit dialog's Yes quits.
            OpenBrowserBtn link = new GameObject("Link").AddComponent<OpenBrowserBtn>();
            link.forcePageUrl = "https://example.org/help";
            Assert.Contains("[InAppBrowser] https://example.org/help", Boot.Logged(link.OnClick));
            new GameObject("Page").AddComponent<MainPage>().OnYesBtnClick();
            Assert.True(Application.quitRequested);
        }

        [Fact]
        public void TheARButtonSavesAScreenshotIntoTheDataFolder()
        {
            Boot.ToMain();
            GameObject button = new GameObject("Screenshot");
            button.AddComponent<Button>();
            button.AddComponent<ARTakeScreenshot>();
            // One frame runs before the click, so the component's setup has happened by then.
            Boot.Steps(1);

            button.GetComponent<Button>().onClick.Invoke();
            Boot.Steps(1);

            // Exactly one png must exist whose name has at least three dashes.
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, "*-*-*-*.png"));
        }
    }
}
