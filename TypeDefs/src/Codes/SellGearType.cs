namespace TypeDefs.Codes
{
    /// <summary>
    /// What SellGear asks for; sent as an int under ParameterCode.LEVEL_INDEX.
    /// </summary>
    public enum SellGearType
    {
        SELL,
        REPAIR,
        UPGRADE
    }
}
