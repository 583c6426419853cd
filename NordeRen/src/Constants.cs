namespace NordeRen {
	public class Constants {

		public class PersistenceKeys{
			public const  string USER_UID 	= "USER_UID";
			public const  string GPGS_UID 	= "GPGS_UID";
			public const  string GAME_CENTER_UID 	= "GAME_CENTER_UID";
			public const  string SOUND_VOLUME = "SOUND_VOLUME";
			public const  string MUSIC_VOLUME = "MUSIC_VOLUME";
			public const  string RATED  = "RATED";
			public const  string CRAFT  = "CRAFT";
			public const  string FIRST_SHOWN = "first_shown";
			public const  string TUTORIAL_LAST_STEP = "TUTORIAL_LAST_STEP";
			public const  string COMBATS_COUNT = "COMBATS_COUNT";
            public const  string CLAN_EVENT = "CLAN_EVENT";
            public const  string NEW_SPECIALS = "NEW_SPECIALS";
            public const string NEW_CHARACTERS = "NEW_CHARACTERS";
            public const string NEW_SKINS = "NEW_SKINS";
            public const  string SALES_LAST_TIME_SHOWN = "SALES_LAST_TIME_SHOWN";
            public const  string CLAN_AVAILP_SHOWN = "CLAN_AVAILP_SHOWN";
            public const  string SUBS_LAST_TIME_SHOWN = "SUBS_LAST_TIME_SHOWN";
            public const  string LANG = "LANG";
            public const  string AND_PERM_SHOWN = "AND_PERM_SHOWN";
            public const  string BATTLE_END_REASON = "BATTLE_END_REASON";
		}
		
		public class Photon{
			// IPs
			public const string LOCAL_IP = "192.168.20.29";
			public const string TEST_IP = "master.game-test.example";
			public const string PRODUCTION_IP = "prod.game-server.example";
			public const string MASTER_PORT = "4530";
			public const string APP_NAME = "VersusServer";

			public enum ServerType {
				LOCAL,
				TEST,
				PRODUCTION
			}

		}
		
		public class Scenes{
			public const string LOADING = "Loading";
			public const string RELOADING = "Reloading";
			public const string MAIN = "Main";
			public const string COMBAT = "Combat";
		}
		
		public class Prefabs{
			public const string PREFAB_PATH = "Prefabs/";
			public const string MENU_CHAR_PATH = "Prefabs/Characters/Menu/";
			public const string COMBAT_CHAR_PATH = "Prefabs/Characters/Combat/";
			public const string CHARACTER_BASE_PATH = "Prefabs/Characters/Base/Base_";
			public const string COMBAT_ENVIRONMENT_PATH = "Prefabs/Arena/";
            public const string DEFAULT_CHAR = "MOVIEFUN";
			public static readonly string[] AVAILABLE_ARENAS = {"MOVIEFUN","NIGHTMARE", "GUARD", "TRIPLETS", "MOONLIGHT"};
		}
		
		public class AssetBundles{
			public static string ASSET_BUNDLES_PATH = "https://assets.game-cdn.example/AssetBundles/";
		}
		
		public class Tags{
			public const string OVERLAY_CANVAS = "OverlayCanvas";
		}

		public class Common{
			public static string TYPE_DEFS_PATH = "http://typedefs.game-cdn.example/TypeDefs.dll";
			public static string TYPE_DEFS_LOCAL_PATH = "Assets/NordeRen/Server/TypeDefs.dll";
		}

		public class Ads {
			public static string GAME_ID = 
				#if UNITY_ANDROID
			"YOUR_ANDROID_GAME_ID";
			#elif UNITY_IOS
			"YOUR_IOS_GAME_ID";
			#else
			"";
			#endif
		}

        public class Analitycs{
            public const string DISCONNECT = "disconnected";
            public const string CLOSE = "closed_game";
            public class EventNames { public const string FIGHT = "fight"; }
            public class ParameterNames { public const string NUM = "num"; }
        }
	}
}
