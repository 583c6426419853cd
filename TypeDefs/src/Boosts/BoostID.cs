/*
 * Lists the ten boost kinds that a BoostInfo can carry in its ID property.
 */
using System.Xml.Serialization;

namespace TypeDefs.Boosts {
    public enum BoostID {
        CHEST_TIME,
        CRAFT_MACHINE_COST,
        DAILY_BONUS,
        ARENA_WIN_REWARD,
        SPECIAL_BUNDLE,
        TELEPORT,
        SHIELD,
        SAW,
        LIGHTNING,
        VIP
    }
}
