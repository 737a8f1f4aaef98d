// Stand-in for Android (Mono.Android): Android.Content, Android.Content.PM, Android.Net and the Android resource and manifest names.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.OS;
using Android.Views;

namespace Android
{
    public sealed class Manifest : Java.Lang.Object
    {
        public sealed class Permission : Java.Lang.Object
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed class Resource
    {
        public sealed class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Sensor = 4,
        SensorLandscape = 6,
        SensorPortrait = 7,
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        NewDocument = 0x80000,
    }

    /// <summary>
    /// Derives from System.Exception here; in Mono.Android this exception is a Java runtime
    /// exception type.
    /// </summary>
    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Java.Lang.Class cls)
        {
            this.Class = cls;
        }

        internal Java.Lang.Class Class { get; }

        public override string ToString()
        {
            return this.Class.Type.FullName;
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            this.Action = action;
        }

        /// <summary>
        /// Keeps the class as a Type and ignores the context, where Mono.Android's Intent builds a
        /// ComponentName for its Component.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            this.Component = type;
        }

        public string Action { get; }

        /// <summary>
        /// The class an explicit intent names.
        /// </summary>
        public Type Component { get; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public string GetStringExtra(string name)
        {
            return this.extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return this.extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;
        }

        public string[] GetStringArrayExtra(string name)
        {
            return this.extras.TryGetValue(name, out var value) ? value as string[] : null;
        }

        public Intent PutExtra(string name, string value)
        {
            this.extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            this.extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            this.extras[name] = value;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            this.Data = data;
            this.Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            this.Data = data;
            this.Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            this.Flags = flags;
            return this;
        }

        /// <summary>
        /// Android's Intent.toString labels its parts, as act= and dat=; this one lists the bare
        /// values.
        /// </summary>
        public override string ToString()
        {
            return "Intent { " + (this.Action ?? this.Component?.FullName) + (this.Data == null ? string.Empty : " " + this.Data) + (this.Type == null ? string.Empty : " " + this.Type) + " }";
        }
    }

    /// <summary>
    /// The device as the app sees it. System services are one per device; started activities and
    /// services are recorded, and an intent service runs its work on a worker thread.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string DownloadService = "download";
        public const string JobSchedulerService = "jobscheduler";
        public const string NotificationService = "notification";
        public const string WindowService = "window";

        private static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>
        {
            { DownloadService, new DownloadManager() },
            { JobSchedulerService, new JobScheduler() },
            { NotificationService, new NotificationManager() },
            { WindowService, new WindowManager() },
        };

        /// <summary>
        /// Every intent handed to StartActivity or StartActivityForResult, oldest first.
        /// </summary>
        public static IList<Intent> StartedActivities { get; } = new List<Intent>();

        /// <summary>
        /// The work of every service started with StartService, oldest first.
        /// </summary>
        public static IList<Task> StartedServices { get; } = new List<Task>();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return name != null && Services.TryGetValue(name, out var service) ? service : null;
        }

        /// <summary>
        /// An implicit VIEW intent needs data for an app to take it; any other intent is taken.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            // Stands in for resolving the intent: only an implicit VIEW intent without data fails
            // here, whereas Android throws whenever no installed activity matches the intent.
            if (intent.Component == null && intent.Action == Intent.ActionView && intent.Data == null)
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }

            lock (StartedActivities)
            {
                StartedActivities.Add(intent);
            }
        }

        public virtual ComponentName StartService(Intent service)
        {
            // The service is built by its constructor alone and an IntentService's work starts at
            // once on a pool thread; Android creates and starts services itself.
            var instance = (Service)Activator.CreateInstance(service.Component);
            var work = instance is IntentService intentService
                ? Task.Run(() => intentService.HandleIntent(service))
                : Task.CompletedTask;
            lock (StartedServices)
            {
                StartedServices.Add(work);
            }

            return new ComponentName(this, Java.Lang.Class.FromType(service.Component));
        }
    }

    public class ContextWrapper : Context
    {
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public abstract string Host { get; }

        public static Uri Parse(string uriString)
        {
            return new StringUri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new StringUri("file://" + file.AbsolutePath);
        }

        private sealed class StringUri : Uri
        {
            private readonly string text;

            public StringUri(string text)
            {
                this.text = text;
            }

            public override string Host => System.Uri.TryCreate(this.text, UriKind.Absolute, out var uri) && !uri.IsFile ? uri.Host : null;

            public override string ToString()
            {
                return this.text;
            }
        }
    }
}
