/*
 * Enumerates the five states an element of a collection can hold.
 */
namespace NordeRen
{
  public enum CollectionElementState
  {
    UNAVAILABLE, ACTIVE, CAN_BUY, CAN_BUY_SKIN, CAN_CHOOSE
  }
}
