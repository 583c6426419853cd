/*
 * Lists config names as string constants; most match the base names of the files in
 * Constants.ConfigFileNames, such as CharactersInfo and CharactersInfo.xml.
 */
namespace TypeDefs.Utils.Config
	{
		public class ConfigNames
		{
			public const string CHARS_INFO 		= "CharactersInfo";
			public const string SPECS_INFO 		= "SpecialsInfo";
			public const string EFFS_INFO 		= "EffectsInfo";
			/// <summary>
			/// Unlike the other values, this one ends with an underscore.
			/// </summary>
			public const string LOCALE	 		= "LOCALE_";
			public const string CONSUM_INFO		= "ConsumablesInfo";
			public const string CHEST_INFO		= "ChestInfo";
			public const string SHOP_INFO		= "ShopInfo";
			public const string CRAFT_INFO		= "CraftInfo";
			public const string LEAGUE_INFO		= "LeagueInfo";
			public const string GENERAL_SETTINGS= "GeneralSettingsInfo";
		    public const string TUTORIAL_INFO = "TutorialInfo";
		    public const string COMBAT_INFO = "CombatInfo";
		    public const string CLANS_INFO = "ClansInfo";
		    public const string CHALLENGES_INFO = "ChallengesInfo";
            public const string ACHIEVEMENTS_INFO = "AchievementsInfo";
            public const string BOOST_INFO = "BoostInfo";
            /// <summary>
            /// This name differs from the Gears.xml value in Constants.ConfigFileNames.GEARS_INFO.
            /// </summary>
            public const string GEARS_INFO = "GearsInfo";
		}
	}
