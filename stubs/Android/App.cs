// Stand-in for Android (Mono.Android): Android.App and Android.App.Job.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }

        public string Icon { get; set; }

        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Name { get; set; }

        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }

        public string Permission { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Application : ContextWrapper
    {
        /// <summary>
        /// The application context of the running process.
        /// </summary>
        public static Context Context { get; set; } = new Application();
    }

    /// <summary>
    /// A screen. Nothing calls its lifecycle by itself: the host drives it with the Perform methods.
    /// </summary>
    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; } = new Intent("android.intent.action.MAIN");

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public Window Window { get; } = new Window();

        public bool IsFinishing { get; private set; }

        public bool IsResumed { get; private set; }

        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// The request codes of StartActivityForResult calls still waiting for a result.
        /// </summary>
        public IList<int> PendingRequestCodes { get; } = new List<int>();

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            // No activity starts and OnActivityResult is not called by itself: the request code
            // waits in PendingRequestCodes until the host calls DeliverActivityResult, whereas
            // Android calls OnActivityResult when the started activity finishes.
            this.StartActivity(intent);
            this.PendingRequestCodes.Add(requestCode);
        }

        public virtual void OnBackPressed()
        {
            this.Finish();
        }

        public void Finish()
        {
            // Only the flag is set: OnPause and OnDestroy run only when the host calls the Perform
            // methods, whereas Android goes on to pause and destroy a finishing activity.
            this.IsFinishing = true;
        }

        public void PerformCreate(Bundle savedInstanceState)
        {
            this.OnCreate(savedInstanceState);
        }

        public void PerformResume()
        {
            this.OnResume();
        }

        public void PerformPause()
        {
            this.OnPause();
        }

        public void PerformDestroy()
        {
            this.OnDestroy();
        }

        /// <summary>
        /// Answers an earlier StartActivityForResult, as the started activity would on finishing.
        /// </summary>
        public void DeliverActivityResult(int requestCode, Result resultCode, Intent data)
        {
            this.PendingRequestCodes.Remove(requestCode);
            this.OnActivityResult(requestCode, resultCode, data);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            this.IsDestroyed = false;
        }

        protected virtual void OnResume()
        {
            this.IsResumed = true;
        }

        protected virtual void OnPause()
        {
            this.IsResumed = false;
        }

        protected virtual void OnDestroy()
        {
            this.IsDestroyed = true;
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }

    public abstract class Service : ContextWrapper
    {
    }

    /// <summary>
    /// Runs each intent given to StartService through <see cref="OnHandleIntent"/>, one at a time.
    /// </summary>
    public abstract class IntentService : Service
    {
        private static readonly object Gate = new object();

        protected IntentService(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        internal void HandleIntent(Intent intent)
        {
            // The lock is static, so intents of all IntentService subclasses run one at a time on
            // the calling thread; on Android each service has its own worker thread, so different
            // services run side by side.
            lock (Gate)
            {
                this.OnHandleIntent(intent);
            }
        }

        protected abstract void OnHandleIntent(Intent intent);
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }

        public string ContentTitle { get; internal set; }

        public string ContentText { get; internal set; }

        public int SmallIcon { get; internal set; }

        public long When { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            this.Id = id;
            this.Name = name;
            this.Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Keeps the channels created and the notifications posted, by id.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        public IDictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        public IDictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (this.Channels)
            {
                this.Channels[channel.Id] = channel;
            }
        }

        public void Notify(int id, Notification notification)
        {
            lock (this.Notifications)
            {
                this.Notifications[id] = notification;
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        UpdateCurrent = 0x8000000,
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent, int requestCode, PendingIntentFlags flags)
        {
            this.Intent = intent;
            this.RequestCode = requestCode;
            this.Flags = flags;
        }

        public Intent Intent { get; }

        public int RequestCode { get; }

        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The context is ignored and each call makes a new object; Android hands back the
            // existing PendingIntent for a matching intent and request code, replacing its extras
            // under UpdateCurrent.
            return new PendingIntent(intent, requestCode, flags);
        }
    }

    public enum DownloadVisibility
    {
        VisibleNotifyCompleted = 1,
    }

    /// <summary>
    /// Downloads each enqueued request over HTTP with its headers into the shared storage.
    /// </summary>
    public class DownloadManager : Java.Lang.Object
    {
        private static readonly HttpClient Client = new HttpClient();

        public IList<Request> Requests { get; } = new List<Request>();

        public IDictionary<long, Task> Downloads { get; } = new Dictionary<long, Task>();

        public long Enqueue(Request request)
        {
            lock (this.Requests)
            {
                this.Requests.Add(request);
                var id = this.Requests.Count;
                this.Downloads[id] = Task.Run(() => Download(request));
                return id;
            }
        }

        private static async Task Download(Request request)
        {
            var message = new HttpRequestMessage(HttpMethod.Get, request.Uri.ToString());
            foreach (var header in request.Headers.Where(header => header.Value != null))
            {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            using (var response = await Client.SendAsync(message))
            {
                response.EnsureSuccessStatusCode();
                var path = request.DestinationPath ?? Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, Android.OS.Environment.DirectoryDownloads, Path.GetFileName(request.Uri.ToString()));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, await response.Content.ReadAsByteArrayAsync());
            }
        }

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri)
            {
                this.Uri = uri;
            }

            public Android.Net.Uri Uri { get; }

            public IList<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();

            public string DestinationPath { get; private set; }

            public bool ScanningByMediaScanner { get; private set; }

            public DownloadVisibility NotificationVisibility { get; private set; }

            public Request AddRequestHeader(string header, string value)
            {
                this.Headers.Add(new KeyValuePair<string, string>(header, value));
                return this;
            }

            /// <summary>
            /// This only records the request: no media scan runs and no download notification is
            /// shown, unlike Android's DownloadManager.
            /// </summary>
            public void AllowScanningByMediaScanner()
            {
                this.ScanningByMediaScanner = true;
            }

            public Request SetDestinationInExternalPublicDir(string dirType, string subPath)
            {
                this.DestinationPath = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, dirType, subPath);
                return this;
            }

            public Request SetNotificationVisibility(DownloadVisibility visibility)
            {
                this.NotificationVisibility = visibility;
                return this;
            }
        }
    }
}

namespace Android.App.Job
{
    public class JobInfo : Java.Lang.Object
    {
        private JobInfo(int id, ComponentName service, long minLatencyMillis, long intervalMillis)
        {
            this.Id = id;
            this.Service = service;
            this.MinLatencyMillis = minLatencyMillis;
            this.IntervalMillis = intervalMillis;
        }

        public int Id { get; }

        public ComponentName Service { get; }

        public long MinLatencyMillis { get; }

        public long IntervalMillis { get; }

        public bool IsPeriodic => this.IntervalMillis > 0;

        public class Builder : Java.Lang.Object
        {
            private readonly int jobId;
            private readonly ComponentName jobService;
            private long minLatencyMillis;
            private long intervalMillis;

            public Builder(int jobId, ComponentName jobService)
            {
                this.jobId = jobId;
                this.jobService = jobService;
            }

            public Builder SetMinimumLatency(long minLatencyMillis)
            {
                this.minLatencyMillis = minLatencyMillis;
                return this;
            }

            public Builder SetPeriodic(long intervalMillis)
            {
                this.intervalMillis = intervalMillis;
                return this;
            }

            public JobInfo Build()
            {
                // Build accepts any values, unlike Android, which raises a periodic interval below
                // 15 minutes to that minimum and throws when a periodic job also sets a minimum
                // latency.
                return new JobInfo(this.jobId, this.jobService, this.minLatencyMillis, this.intervalMillis);
            }
        }
    }

    public class JobParameters : Java.Lang.Object
    {
        internal JobParameters(JobInfo job)
        {
            this.Job = job;
        }

        internal JobInfo Job { get; }

        public int JobId => this.Job.Id;
    }

    /// <summary>
    /// Keeps the scheduled jobs by id; the host runs one with <see cref="RunJob"/> when its time has come. A periodic
    /// job stays scheduled for its next period.
    /// </summary>
    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultFailure = 0;
        public const int ResultSuccess = 1;

        private readonly List<JobInfo> jobs = new List<JobInfo>();

        public IList<JobInfo> AllPendingJobs
        {
            get
            {
                lock (this.jobs)
                {
                    return this.jobs.ToList();
                }
            }
        }

        public int Schedule(JobInfo job)
        {
            lock (this.jobs)
            {
                this.jobs.RemoveAll(pending => pending.Id == job.Id);
                this.jobs.Add(job);
            }

            return ResultSuccess;
        }

        /// <summary>
        /// Starts the pending job with the given id in a new instance of its service; returns what
        /// OnStartJob returned (true while the job still works on), or false if no such job is pending.
        /// </summary>
        public bool RunJob(int jobId)
        {
            JobInfo job;
            lock (this.jobs)
            {
                job = this.jobs.FirstOrDefault(pending => pending.Id == jobId);
                if (job?.IsPeriodic == false)
                {
                    this.jobs.Remove(job);
                }
            }

            if (job == null)
            {
                return false;
            }

            // MinLatencyMillis is not checked, so a job runs as soon as the host asks; Android
            // does not start a job before its minimum latency.
            var service = (JobService)Activator.CreateInstance(job.Service.Class.Type);
            service.Scheduler = this;
            return service.OnStartJob(new JobParameters(job));
        }

        internal void Finished(JobParameters parameters, bool wantsReschedule)
        {
            if (wantsReschedule)
            {
                // The job goes back at once with no backoff, whereas Android delays a rescheduled
                // job by a backoff.
                this.Schedule(parameters.Job);
            }
        }
    }

    public abstract class JobService : Service
    {
        internal JobScheduler Scheduler { get; set; }

        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        public void JobFinished(JobParameters @params, bool wantsReschedule)
        {
            this.Scheduler?.Finished(@params, wantsReschedule);
        }
    }
}
