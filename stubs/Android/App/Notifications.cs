// Stand-in for notifications and pending intents of Android.App (Mono.Android): the phone records
// each notification (Android.Driver.Device.Notifications) and can open its content intent.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Driver;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        internal Notification() { }

        internal string Title { get; set; }
        internal string Text { get; set; }
        internal string Ticker { get; set; }
        internal int Number { get; set; }
        internal int SmallIcon { get; set; }
        internal int Defaults { get; set; }
        internal bool AutoCancel { get; set; }
        internal PendingIntent ContentIntent { get; set; }
        internal string ChannelId { get; set; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        internal string Id { get; }
        internal string Name { get; }
        internal NotificationImportance Importance { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }

        public void CreateNotificationChannel(NotificationChannel channel) { }

        public void Notify(int id, Notification notification)
        {
            Phone.Notify(id, notification);
        }

        public void Cancel(int id)
        {
            Phone.CancelNotification(id);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly bool _service;

        private PendingIntent(Intent intent, bool service)
        {
            Intent = intent.Clone();
            _service = service;
        }

        internal Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, false);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, true);
        }

        /// <summary>Sends the intent, filled in with the action and extras of fillIn.</summary>
        internal void Send(Intent fillIn)
        {
            Intent intent = Intent.Clone();
            if (fillIn != null)
            {
                intent.FillIn(fillIn);
            }
            if (_service)
            {
                Phone.StartService(intent);
            }
            else
            {
                Phone.StartActivity(intent.AddFlags(ActivityFlags.NewTask), null, -1);
            }
        }

        public override string ToString()
        {
            return "PendingIntent{" + (_service ? "service " : "activity ") + Intent + "}";
        }
    }
}
