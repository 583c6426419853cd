// Stands in for Google Play Games (GooglePlayGames): activating the platform does nothing off the device; sign-in goes through the engine's Social stand-in.
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }

        public static void Activate() { }
    }
}
