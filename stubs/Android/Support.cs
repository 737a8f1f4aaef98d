// Stand-in for Android Support v4 (Android.Support.V4.App, Android.Support.V4.Content).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        /// <summary>
        /// The dangerous permissions the user has granted; none until granted.
        /// </summary>
        public static ISet<string> GrantedPermissions { get; } = new HashSet<string>();

        /// <summary>
        /// Any permission not in GrantedPermissions gives Denied, normal ones included, and the
        /// context is ignored; Android grants normal permissions at install time.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            lock (GrantedPermissions)
            {
                return GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        /// <summary>
        /// Every permission request, oldest first; the user has not answered them.
        /// </summary>
        public static IList<string[]> PermissionRequests { get; } = new List<string[]>();

        /// <summary>
        /// Only records the request: unlike Android, no dialog shows, no result callback ever comes
        /// and requestCode is dropped.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            lock (PermissionRequests)
            {
                PermissionRequests.Add(permissions);
            }
        }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                this.notification.ChannelId = channelId;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                this.notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                this.notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.notification.ContentText = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                this.notification.SmallIcon = icon;
                return this;
            }

            public Builder SetWhen(long when)
            {
                this.notification.When = when;
                return this;
            }

            /// <summary>
            /// A notification of the settings so far; later settings do not change it.
            /// </summary>
            public Notification Build()
            {
                return new Notification
                {
                    ChannelId = this.notification.ChannelId,
                    ContentIntent = this.notification.ContentIntent,
                    ContentTitle = this.notification.ContentTitle,
                    ContentText = this.notification.ContentText,
                    SmallIcon = this.notification.SmallIcon,
                    When = this.notification.When == 0 ? Java.Lang.JavaSystem.CurrentTimeMillis() : this.notification.When,
                };
            }
        }
    }
}
