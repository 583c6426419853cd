namespace TypeDefs.Utils.Battle
{
    /// <summary>
    /// Locale keys of the texts shown when the battle connection is lost.
    /// </summary>
    public class LocaleConst
    {
        public const string SID_DISCONNECTED_ERROR = "SID_DISCONNECTED_ERROR";
        public const string SID_RECONNECT = "SID_RECONNECT";
    }
}
