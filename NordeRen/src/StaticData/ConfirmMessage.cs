namespace NordeRen.StaticData
{
    /// <summary>
    /// Named by a using alias in BottomMenuPanel; nothing reads from it.
    /// </summary>
    public static class ConfirmMessage
    {
    }
}
