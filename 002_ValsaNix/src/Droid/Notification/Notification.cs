/*
 * Posts local notifications on a single channel, each opening MainActivity when tapped. The list
 * form of Send posts one notification per model, using its title and localized date. On Android 8
 * and later CreateNotificationChannel must have run first, because a notification on an unknown
 * channel is not shown there. Ids come from a static field shared by every instance, so each new
 * notification gets its own slot instead of replacing an earlier one.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using ValsaNix.Models.Notification;
using Splat;

namespace ValsaNix.Droid.Notification
{
    public class Notification : IEnableLogger
    {
        private const string ChannelId = "Zalvonix_Channel_Id";
        /// <summary>
        /// Last id handed out; it is static so that ids keep rising across instances within the
        /// process.
        /// </summary>
        private static int lastNotificationId;
        private readonly Context context;

        public Notification(Context context)
        {
            this.context = context;
        }

        internal void Send(IEnumerable<NotificationModel> notificationModels)
        {
            this.Log().Info("Sending Notifications");

            foreach (var notificationModel in notificationModels)
            {
                this.Send(notificationModel.Title, notificationModel.LocalizedDate);
            }
        }

        internal void Send(string title, string subTitle)
        {
            this.SendNoification(title, subTitle);
        }

        internal void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            var name = "Zalvonix";
            var description = "ZalvonixChannel";

            var channel = new NotificationChannel(ChannelId, name, NotificationImportance.Default)
            {
                Description = description
            };

            var notificationManager = (NotificationManager)this.context.GetSystemService(
                Context.NotificationService);

            notificationManager.CreateNotificationChannel(channel);
        }

        private void SendNoification(string title, string subTitle)
        {
            var intent = new Intent(this.context, typeof(MainActivity));
            // Request code 0 with UpdateCurrent makes every notification reuse one pending intent.
            // Immutable keeps its contents from being changed once it is handed to the system.
            var pendingIntent = PendingIntent.GetActivity(
                this.context,
                0,
                intent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var builder = new NotificationCompat.Builder(this.context, ChannelId)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(title)
                .SetContentText(subTitle)
                .SetSmallIcon(Resource.Drawable.visualization);

            var notification = builder.Build();
            var notificationManager =
                this.context.GetSystemService(Context.NotificationService) as NotificationManager;
            // The posting time, kept apart from the last id so notifications posted in the same millisecond each stay.
            var notificationId = lastNotificationId = System.Math.Max((int)Java.Lang.JavaSystem.CurrentTimeMillis(), lastNotificationId + 1);
            // For example, if two posts read the clock as 1000, they get ids 1000 and 1001. The
            // int cast keeps only the low 32 bits of the millisecond time.
            notificationManager.Notify(notificationId, notification);

            builder.SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis());
        }
    }
}
