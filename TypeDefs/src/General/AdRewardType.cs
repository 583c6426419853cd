/*
 * Byte-backed ad reward kinds; CHEST_SPEED_UP, the only member, is 0.
 */
namespace TypeDefs.General
{
    public enum AdRewardType : byte
    {
        CHEST_SPEED_UP,  
    }
}
