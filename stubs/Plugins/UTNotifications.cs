// Stand-in for the UTNotifications device-notification plugin (NotificationsLibrary.UTNotifications.Src):
// Manager.Instance is a plain in-memory notifier that keeps posted and scheduled notifications, the badge
// and the enabled flag, for the host's part to read.
using System;
using System.Collections.Generic;

namespace NotificationsLibrary.UTNotifications.Src
{
    public class ReceivedNotification
    {
    }

    public abstract class Manager
    {
        private static Manager _instance;

        public static Manager Instance
        {
            get
            {
                // Unlike the plugin, which picks a manager for the device's platform, this stub
                // always makes the in-memory LocalNotificationsManager, so nothing is shown on the
                // device.
                if (_instance == null) _instance = new LocalNotificationsManager();
                return _instance;
            }
        }

        public abstract bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false);
        public abstract bool IsInitialized();
        public abstract bool NotificationsEnabled();
        public abstract void SetNotificationsEnabled(bool enabled);
        public abstract void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1);
        public abstract void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1);
        public abstract void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1);
        public abstract void CancelNotification(int id);
        public abstract void CancelAllNotifications();
        public abstract void HideNotification(int id);
        public abstract void HideAllNotifications();
        public abstract int GetBadge();
        public abstract void SetBadge(int bandgeNumber);
    }

    /// <summary>One notification as the device holds it.</summary>
    public class LocalNotification
    {
        public int Id;
        public string Title;
        public string Text;
        /// <summary>Seconds from scheduling to the first trigger; 0 for a notification posted at once.</summary>
        public int TriggerInSeconds;
    }

    public class LocalNotificationsManager : Manager
    {
        public readonly List<LocalNotification> Posted = new List<LocalNotification>();
        public readonly List<LocalNotification> Scheduled = new List<LocalNotification>();
        public int Badge;
        public bool Enabled = true;
        public bool Initialized;

        /// <summary>
        /// Every argument is ignored and the call always succeeds; ids are kept exactly as passed,
        /// whatever startId or incrementalId ask for.
        /// </summary>
        public override bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            Initialized = true;
            return true;
        }

        public override bool IsInitialized()
        {
            return Initialized;
        }

        public override bool NotificationsEnabled()
        {
            return Enabled;
        }

        public override void SetNotificationsEnabled(bool enabled)
        {
            Enabled = enabled;
        }

        public override void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            Posted.RemoveAll(n => n.Id == id);
            Posted.Add(Create(0, title, text, id));
            if (badgeNumber >= 0) Badge = badgeNumber;
        }

        /// <summary>
        /// Scheduled entries never fire or move to Posted here, and badgeNumber, userData and the
        /// profile are dropped; only PostLocalNotification sets the badge.
        /// </summary>
        public override void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            Scheduled.RemoveAll(n => n.Id == id);
            Scheduled.Add(Create(triggerInSeconds, title, text, id));
        }

        public override void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            Scheduled.RemoveAll(n => n.Id == id);
            // The repeat interval is dropped: the entry keeps only the whole seconds from now to
            // the first trigger, clamped at 0 when that time has passed.
            Scheduled.Add(Create((int)Math.Max(0, (firstTriggerDateTime - DateTime.Now).TotalSeconds), title, text, id));
        }

        public override void CancelNotification(int id)
        {
            Scheduled.RemoveAll(n => n.Id == id);
            Posted.RemoveAll(n => n.Id == id);
        }

        public override void CancelAllNotifications()
        {
            Scheduled.Clear();
            Posted.Clear();
        }

        public override void HideNotification(int id)
        {
            Posted.RemoveAll(n => n.Id == id);
        }

        public override void HideAllNotifications()
        {
            Posted.Clear();
        }

        public override int GetBadge()
        {
            return Badge;
        }

        public override void SetBadge(int bandgeNumber)
        {
            Badge = bandgeNumber;
        }

        private static LocalNotification Create(int triggerInSeconds, string title, string text, int id)
        {
            return new LocalNotification { Id = id, Title = title, Text = text, TriggerInSeconds = triggerInSeconds };
        }
    }
}
