namespace TypeDefs.Combat
{
    /// <summary>
    /// Stickers are sent as a byte, and each value is its position, starting with JOY = 0.
    /// </summary>
    public enum StickerType : byte
    {
        JOY, // Радость
        SADNESS, // Печаль
        ANGER, // Гнев
        MOCKERY, // Издевательство
        GG, // Поражение
        KISS, // Поцелуй
        FRIGHT, // Трус
        POO, // Говноход
        SUPPLY
    }
}
