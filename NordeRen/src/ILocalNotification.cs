/*
 * Declares how to schedule and cancel local notifications, keyed by an integer id.
 */
namespace NordeRen
{
  using System;

  public interface ILocalNotification
  {
    void Set(int id, string title, string body, string button, DateTime time);
    void Cancel(int id);
  }
}
