// Stand-in for the Area730 Android local notifications plugin: keeps what was scheduled or cancelled, shows nothing.
using System;
using System.Collections.Generic;

namespace Area730.Notifications
{
    public sealed class NotificationBuilder
    {
        private readonly Notification notification;

        public NotificationBuilder(int id, string title, string body)
        {
            notification = new Notification { id = id, title = title, body = body };
        }

        public NotificationBuilder setTicker(string ticker) { notification.ticker = ticker; return this; }

        public NotificationBuilder setDelay(TimeSpan delay) { return setDelay((long)delay.TotalMilliseconds); }

        public NotificationBuilder setDelay(long delayMilliseconds) { notification.delayMilliseconds = delayMilliseconds; return this; }

        public NotificationBuilder setLargeIcon(string icon) { notification.largeIcon = icon; return this; }

        public NotificationBuilder setSound(string sound) { notification.sound = sound; return this; }

        public NotificationBuilder setVibrate(long[] pattern) { notification.vibratePattern = pattern; return this; }

        public Notification build() { return notification.Copy(); }
    }

    public sealed class Notification
    {
        public int id;
        public string title;
        public string body;
        public string ticker;
        public long delayMilliseconds;
        public string largeIcon;
        public string sound;
        public long[] vibratePattern;

        internal Notification Copy() { return (Notification)MemberwiseClone(); }
    }

    public static class AndroidNotifications
    {
        // One pending notification per id: scheduling under an id already held replaces it, as on the device.
        private static readonly Dictionary<int, Notification> scheduled = new Dictionary<int, Notification>();

        public static IReadOnlyDictionary<int, Notification> Scheduled { get { return scheduled; } }

        /// <summary>
        /// Only records the notification under its id and never shows it, unlike the plugin, which
        /// hands it to Android to display after the delay.
        /// </summary>
        public static void scheduleNotification(Notification notification) { scheduled[notification.id] = notification; }

        public static void cancelNotification(int id) { scheduled.Remove(id); }

        public static void cancelAll() { scheduled.Clear(); }
    }
}
