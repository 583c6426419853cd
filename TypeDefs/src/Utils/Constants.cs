/*
 * Gathers shared constants: a version code, an interval value, config file names and default
 * display names for character uids, with a lookup that turns a uid into its display name.
 */
namespace TypeDefs.Utils
{
	public class Constants
	{
		/// <summary>
		/// Declared static readonly rather than const, so other assemblies read the value at run
		/// time instead of compiling it in.
		/// </summary>
		public static readonly int VERSION_CODE = 17;

		/// <summary>
		/// Declared const, so its value is copied into each assembly that uses it when that
		/// assembly is compiled.
		/// </summary>
		public const int DISCONNECT_INTERVAL = 300000;

		public class ConfigFileNames
		{
			public const string CHARACTERS_INFO = "CharactersInfo.xml";
			public const string SM_INFO_DATA = "SMInfoData.xml";
			public const string CONSUMABLE_INFO_DATA = "ConsumableInfoData.xml";
			public const string CHEST_INFO_DATA = "ChestInfoData.xml";
			public const string LOCALE_INFO = "LocaleInfo.xml";
			public const string EFFECTS_INFO_DATA = "EffectsInfoData.xml";
			public const string COMBAT_SETTINGS_INFO = "CombatSettingsInfo.xml";
			public const string SHOP_DATA = "ShopData.xml";
			public const string CRAFT_INFO = "CraftInfo.xml";
			public const string GENERAL_SETTINGS_INFO = "GeneralSettingsInfo.xml";
			public const string LEAGUE_INFO = "LeagueInfo.xml";
			public const string TUTORIAL_INFO = "TutorialInfo.xml";
			public const string AI_INFO = "AIInfo.xml";
			public const string MISSION_INFO = "MissionInfoData.xml";
			/// <summary>
			/// Holds the same file name as CHEST_INFO_DATA, so both constants name one file.
			/// </summary>
			public const string CHEST_INFO = "ChestInfoData.xml";
			public const string DAILY_BONUS_DATA = "DailyBonusData.xml";
			public const string ARENA_CONDITIONS_DATA = "ArenaConditionsData.xml";
			public const string STORY_INFO = "StoryInfo.xml";
			public const string CLANS_INFO = "ClansInfo.xml";
			public const string GEARS_INFO = "Gears.xml";
			public const string CHALLENGES_DATA = "ChallengesData.xml";
			public const string ACHIEVEMENTS_DATA = "AchievementsData.xml";
			public const string BOOSTS_DATA = "BoostsData.xml";
		}
        /// <summary>
        /// Display names for characters; several differ from their uid, such as TOWER_DRON giving
        /// D.A.R.L.I.E. and MOVIEFUN giving Movie Fan.
        /// </summary>
        public class DefaultCharacterNames
        {
            public const string GUARD = "Guard";
            public const string ACIDBURN = "Acidburn";
            public const string NIGHTMARE = "Nightmare";
            public const string MOONLIGHT = "Moonlight";
            public const string ANIMAYA = "Animaya";
            public const string HEAP = "Heap";
            public const string MOVIE_FUN = "Movie Fan";
            public const string STARTKONG = "Starkong";
            public const string TRIPLETS = "Triplets";
            public const string TOWER_DRON = "D.A.R.L.I.E.";
            public const string QUEEN = "Queen";
            public const string TITAN = "T.I.T.A.N.";
            public const string CHAMANI = "ChamanI";
            public const string SOLDIER = "Soldier";
            public const string EDGE = "Edge";

            /// <summary>
            /// Matching is exact and case-sensitive: "QUEEN" gives "Queen", while "queen" or any
            /// unlisted uid falls through to "No Name".
            /// </summary>
            public static string GetDefaultForCharacterUID(string uid)
            {
                // Null and empty uids get the same fallback as unknown ones.
                if (string.IsNullOrEmpty(uid))
                    return "No Name";

                switch (uid)
                {
                    case "GUARD":
                        return GUARD;
                    case "NIGHTMARE":
                        return NIGHTMARE;
                    case "ACIDBURN":
                        return ACIDBURN;
                    case "MOONLIGHT":
                        return MOONLIGHT;
                    case "ANIMAYA":
                        return ANIMAYA;
                    case "HEAP":
                        return HEAP;
                    // This uid has no underscore, unlike the MOVIE_FUN constant it returns.
                    case "MOVIEFUN":
                        return MOVIE_FUN;
                    case "STARKONG":
                        return STARTKONG;
                    case "TRIPLETS":
                        return TRIPLETS;
                    case "TOWER_DRON":
                        return TOWER_DRON;
                    case "QUEEN":
                        return QUEEN;
                    case "TITAN":
                        return TITAN;
                    case "CHAMANI":
                        return CHAMANI;
                    case "SOLDIER":
                        return SOLDIER;
                    case "EDGE":
                        return EDGE;
                }

                return "No Name";
            }
        }

	}
}
