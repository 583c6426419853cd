/*
 * Enumerates notification categories; the last member, notif_types_amount, has value 5, the count
 * of categories.
 */
namespace NordeRen
{
  public enum NotificationType
  {
    COUNTDOWN, NEW_MISSIONS, FREE_CHEST, PAID_CHEST, CLAN_EVENT, notif_types_amount
  }
}
