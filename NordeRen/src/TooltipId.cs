namespace NordeRen
{
    /// <summary>
    /// Ids passed to VUI.ShowInfoPanel, which takes them as its fontSize argument; a value of 0 or
    /// below keeps the info panel's own font size.
    /// </summary>
    public static class TooltipId
    {
        public const int AGE = -1;
    }
}
