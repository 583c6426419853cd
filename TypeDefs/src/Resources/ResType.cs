/*
 * Int-backed resource kinds; NONE is 0 and the default, and SUB_TOKENS is 13.
 */
namespace TypeDefs.Resources
{
    public enum ResType
    {
        NONE, 
        GOLD, 
        GEMS, 
        EXP, 
        RATING, 
        TIME, 
        TASK, 
        GEAR_DUR, 
        CLAN_POINTS, 
        CLAN_XP,
        CHALLENGE_PTS,
        CHEST,
        HI_SCORE,
        SUB_TOKENS
    }
}
