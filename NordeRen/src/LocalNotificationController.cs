/*
 * Collects pending local notifications by type with their fire times, then hands them all to the
 * platform notifier in one pass. Init resets the map and cancels earlier scheduled notifications.
 * It then queues an inactivity reminder, a next-day missions reminder and a chest reminder for
 * each slot still counting down. The Add methods only record a type and a time; nothing reaches
 * the platform until SetAllNotifications sends each entry with localized texts, using the type's
 * number as the id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TypeDefs;
using TypeDefs.Clans;
using TypeDefs.Consumables;


using ClanEventType = TypeDefs.Clans.ClanData.ClanEventData.EventType;

namespace NordeRen
{
public class LocalNotificationController
{
    ILocalNotification impl;
    private const int COUNTDOWN_TIME = 3 * 24 * 3600; //72 h
    /// <summary>
    /// Holds one entry per type and is created in Init; SetAllNotifications only warns if Init has
    /// not run.
    /// </summary>
    private Dictionary<NotificationType, DateTime> _activeNotifications;
    private ClanEventType _nextEventType;

    public LocalNotificationController()
    {
        impl = new AndroidLocalNotification();
    }

    /// <summary>
    /// Reminders are moved into the 11:00 to 22:00 window by CorrectDayTime, and clan events fire
    /// at 16:00.
    /// </summary>
    private TimeSpan dayTimeRangeMin = new TimeSpan(11, 0, 0);
    private TimeSpan dayTimeRangeMax = new TimeSpan(22, 0, 0);
    private TimeSpan clanNotificationTime = new TimeSpan(16, 0, 0);

    public void Init()
    {
        _activeNotifications = new Dictionary<NotificationType, DateTime>();
        CancelAll();
        AddCountdownNotification();
        AddMissionNotification();

        // Free and paid chests each share one key, so with several chests counting down only the
        // last slot of each kind in the list is kept.
        if (NordeRen.Instance.User.Inventory.ChestSlots.Count > 0)
        {
            var tSlots = NordeRen.Instance.User.Inventory.ChestSlots;
            for (int i = 0; i < tSlots.Count; i++)
            {
                if (tSlots[i].remainedTime > 0)
                {
                    AddChestNotification(tSlots[i].remainedTime, tSlots[i].cType == ChestInfo.ChestType.FREE);
                }
            }
        }
    }

    /// <summary>
    /// Moves a time outside 11:00 to 22:00 to the next 11:00: 08:30 becomes 11:00 the same day, and
    /// 23:15 becomes 11:00 the next day (plus 11:45); times inside the window are kept.
    /// </summary>
    DateTime CorrectDayTime(DateTime dateTime)
    {
        var time = new TimeSpan(dateTime.Hour, dateTime.Minute, dateTime.Second);
        if (time < dayTimeRangeMin)
        {
            dateTime += dayTimeRangeMin - time;
        }
        else if (time > dayTimeRangeMax)
        {
            dateTime += dayTimeRangeMin - time + TimeSpan.FromDays(1);
        }

        return dateTime;
    }

    /// <summary>
    /// Replaces any earlier time for the type, so the latest request wins.
    /// </summary>
    private void AddNotificationByType(NotificationType nType, DateTime dateTime)
    {
        if (_activeNotifications.ContainsKey(nType))
        {
            _activeNotifications.Remove(nType);
        }

        _activeNotifications.Add(nType, dateTime);
    }

    public void AddCountdownNotification()
    {
        if (impl != null)
        {
            // Fires 72 hours from now, shifted into the daytime window.
            var dateTime = DateTime.Now.AddSeconds(COUNTDOWN_TIME);
            AddNotificationByType(NotificationType.COUNTDOWN, CorrectDayTime(dateTime));
        }
    }

    public void AddMissionNotification()
    {
        if (impl != null)
        {
            // Fires at 11:00 tomorrow, set directly without CorrectDayTime.
            var dateTime = DateTime.Today.AddDays(1).Add(dayTimeRangeMin);
            AddNotificationByType(NotificationType.NEW_MISSIONS, dateTime);
        }
    }

    public void AddChestNotification(int secondsTillOpen, bool isFree)
    {
        var nType = isFree ? NotificationType.FREE_CHEST : NotificationType.PAID_CHEST;
        if (impl != null)
        {
            // A negative time removes any pending chest entry of that kind; zero still queues one
            // for the current moment.
            if (secondsTillOpen < 0)
            {
                if (_activeNotifications.ContainsKey(nType))
                {
                    _activeNotifications.Remove(nType);
                }
                return;
            }

            var dateTime = DateTime.Now.AddSeconds(secondsTillOpen);
            AddNotificationByType(nType, dateTime);
        }
    }

    public void AddClanEventNotification(DateTime time, ClanEventType type)
    {
        // Skipped when there is no user or the user has no clan (clanUID of 0 or less).
        if (impl != null && NordeRen.Instance.User != null && NordeRen.Instance.User.Profile.clanUID > 0)
        {
            // Starts from midnight of the event's day and moves to 16:00 that day, or to 16:00 the
            // next day when the event hour is after 16; only the hour is compared, so 17:30 gives
            // the next day but 16:45 keeps the same day.
            var dateTime = new DateTime(time.Date.Year, time.Date.Month, time.Date.Day);

            if (time.Hour > clanNotificationTime.Hours)
            {
                dateTime = dateTime.AddHours(24);
            }

            dateTime = dateTime.AddHours(clanNotificationTime.Hours);
            // Only the latest event type is kept; it selects the localized texts when the
            // notification is sent.
            _nextEventType = type;
            AddNotificationByType(NotificationType.CLAN_EVENT, dateTime);
        }
    }

    public void CancelAll()
    {
        if (impl != null)
        {
            // Cancels ids 0 through notif_types_amount - 1, whether or not each was scheduled.
            for (int i = 0; i < (int)NotificationType.notif_types_amount; i++)
            {
                impl.Cancel(i);
            }
        }
    }

    /// <summary>
    /// Set the notification of the given type for the given time
    /// </summary>
    public void SetNotificationByType(NotificationType type, DateTime time)
    {
        if (impl != null)
        {
            // Builds keys such as SID_NOTIF_<type>_T, _D and _B for the title, body and button;
            // clan events insert the stored event type after the type name.
            var n_type = type.ToString();
            if (type == NotificationType.CLAN_EVENT)
            {
                n_type = n_type + "_" + _nextEventType.ToString();
            }

            impl.Set((int)type, VLocale.Instance.Text("SID_NOTIF_" + n_type + "_T"), VLocale.Instance.Text("SID_NOTIF_" + n_type + "_D"), VLocale.Instance.Text("SID_NOTIF_" + n_type + "_B"), time);
        }
    }

    /// <summary>
    /// Sends every queued entry; a missing or empty map only logs a warning.
    /// </summary>
    public void SetAllNotifications()
    {
        if (_activeNotifications == null)
        {
            GameLogger.Log("Notification Object is null!", GameLogger.LogLevel.WARNING);
            return;
        }

        if (_activeNotifications.Count == 0)
        {
            GameLogger.Log("No active notifications!", GameLogger.LogLevel.WARNING);
            return;
        }

        foreach (KeyValuePair<NotificationType, DateTime> notification in _activeNotifications)
        {
            SetNotificationByType(notification.Key, notification.Value);
        }
    }
}
}
