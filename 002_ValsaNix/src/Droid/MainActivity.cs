/*
 * Hosts the Xamarin.Forms app as the Android launcher activity. It checks whether a Forms
 * Application already exists in the process. On first creation it registers services with the
 * Splat locator, initializes Forms and its plugins, schedules an hourly background job, creates a
 * new App and a notification channel. On a later creation it only reloads the existing
 * Application. Both paths pass any launch URI to the URL-scheme handler. The lifecycle overrides
 * keep VelreBex's background flag current, route activity results to a one-shot callback, and
 * flush the secure cache on destroy.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using Akavache;
using System.Reactive.Linq;
using Plugin.Fingerprint;
using Acr.UserDialogs;
using ValsaNix.ViewModels.Log;
using Plugin.DownloadManager.Abstractions;
using ValsaNix.Droid.Implementation;
using ValsaNix.Droid.Log;
using Splat;
using VelreBex;
using ValsaNix.Droid.BackgroundFetch;

[assembly: ExportRenderer(typeof(ValsaNix.Views.Report.ReportWebView), typeof(ValsaNix.Droid.ReportWebViewRenderer))]
[assembly: ExportRenderer(typeof(ValsaNix.Views.Report.ZoomableScrollView), typeof(ValsaNix.Droid.ZoomScrollViewRenderer))]

namespace ValsaNix.Droid
{
    [Activity(Label = "Zalvonix", Icon = "@drawable/icon", Theme = "@style/MyTheme", 
        MainLauncher = true, Name = "com.zalvonix.mobile.main", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IEnableLogger
    {
        /// <summary>
        /// Set in both OnCreate branches right after LoadApplication; CreateNotificationChannel
        /// reads it, so it must be assigned before that call.
        /// </summary>
        public static Context Context { get; set; }
        /// <summary>
        /// Assigned only in the first-creation branch, so when the activity is recreated it keeps
        /// referring to the activity that first loaded the app.
        /// </summary>
        internal static MainActivity Instance { get; private set; }
        /// <summary>
        /// Holds one pending result handler; a second StartActivity call replaces it, and
        /// OnActivityResult clears it after use.
        /// </summary>
        private Action<int, Result, Intent> resultCallback;

        public override void OnBackPressed()
        {
            // Gives the popup plugin the first chance at the back press; the default activity
            // behavior is passed in as the callback.
            Popup.SendBackPressed(() => { base.OnBackPressed(); });
        }

        public void StartActivity(Intent intent, Action<int, Result, Intent> resultCallback)
        {
            this.resultCallback = resultCallback;

            // Every request uses code 0, and OnActivityResult does not filter on it; the stored
            // callback receives whatever result arrives next.
            StartActivityForResult(intent, 0);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Read before base.OnCreate: a non-null value means LoadApplication already ran in
            // this process, so this is a recreated activity.
            var instanceApplication = Xamarin.Forms.Application.Current;
            base.OnCreate(savedInstanceState);
            if (instanceApplication == null)
            {
                CrossCurrentActivity.Current.Activity = this;
                // Forms flags must be set before Forms.Init.
                Forms.SetFlags("CollectionView_Experimental");

                Instance = this;
                // Runs before Forms.Init and LoadApplication so the locator entries exist before
                // the Forms app starts.
                RegisterDependencies();

                Forms.Init(this, savedInstanceState);

                Xamarin.FormsMaps.Init(this, savedInstanceState);
                FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
                Xamarin.Essentials.Platform.Init(this, savedInstanceState);
                CrossCurrentActivity.Current.Init(this, savedInstanceState);
                // The fingerprint plugin looks the activity up lazily on each use, so it follows
                // whichever activity CurrentActivity tracks.
                CrossFingerprint.SetCurrentActivityResolver(() => CrossCurrentActivity.Current.Activity);
                UserDialogs.Init(this);
                Popup.Init(this, savedInstanceState);
                ScheduleBackgroundFetch();

                var url = Intent.Data;
                // The URI is captured, then cleared from the Intent, so a later OnCreate on the
                // same Intent does not handle it again.
                this.Intent.SetData(null);
                LoadApplication(new App());
                Context = this;

                CreateNotificationChannel();
                // Runs last, once the Forms app is loaded; a launch without a URI does nothing.
                HandleUrlSchemeLaunch(url);
            }
            else
            {
                // Forms and the plugins are already initialized here, so job scheduling and
                // channel creation are skipped and the existing Application is reused.
                var url = Intent.Data;
                this.Intent.SetData(null);
                LoadApplication(instanceApplication);
                Context = this;
                HandleUrlSchemeLaunch(url);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            try
            {
                if (resultCallback != null)
                {
                    // The callback runs at most once; whether it succeeds or throws, it is
                    // cleared, and an exception is only logged as a warning.
                    resultCallback(requestCode, resultCode, data);
                    resultCallback = null;
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e.Message);
                resultCallback = null;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Blocks until the secure cache has written its pending data.
            BlobCache.Secure.Flush().Wait();
        }

        protected override void OnResume()
        {
            base.OnResume();
            VelreBex.VelreBex.IsInBackground = false;
            this.Log().Info("IsInBackground: false");
        }

        protected override void OnPause()
        {
            base.OnPause();
            VelreBex.VelreBex.IsInBackground = true;
            this.Log().Info("IsInBackground: true");
        }

        private void ScheduleBackgroundFetch()
        {
            // Fixed job id; scheduling again with the same id replaces the existing job instead of
            // adding a second one.
            int BackgroundFetchJobServiceID = 1;
            var builder = JobSchedulerHelpers.CreateJobBuilderUsingJobId<BackgroundFetchJobService>(this, BackgroundFetchJobServiceID);

            //schedule every hour
            long HOUR_INTERVAL = 60 * 60 * 1000;
            builder.SetPeriodic(HOUR_INTERVAL);
            var jobInfo = builder.Build();
            var jobScheduler = (Android.App.Job.JobScheduler)GetSystemService(Context.JobSchedulerService);
            var resultOfScheduling = jobScheduler.Schedule(jobInfo);
            // The outcome is only logged; a failed schedule is not retried.
            if(resultOfScheduling == Android.App.Job.JobScheduler.ResultSuccess)
            {
                this.Log().Info("Background Fetch job is scheduled successfully");
            } else
            {
                this.Log().Info("Scheduling background Fetch job is failed");
            }

        }

        private void RegisterDependencies()
        {
            // A download's path name is the FilePath the session handler gives it (relative to the download folder).
            Locator.CurrentMutable.RegisterConstant(new ServiceDownloadManager { PathNameForDownloadedFile = file => file.Headers["FilePath"] }, typeof(IDownloadManager));
            var logSource = new LogSource();
            // NLog is given the path from the same LogSource instance that is then registered as
            // ILogSource, so both share one log path.
            NLogLogger.Register(logSource.LogPath);
            Locator.CurrentMutable.RegisterConstant(logSource, typeof(ILogSource));
        }

        private void CreateNotificationChannel()
        {
            Notification.Notification notification = new Notification.Notification(Context);
            notification.CreateNotificationChannel();
        }

        private void HandleUrlSchemeLaunch(Android.Net.Uri url)
        {
            if (url != null)
            {
                // The URI is passed to the handler as its full string form.
                Locator.Current.GetService<ValsaNix.Helpers.IUrlSchemeHandler>().Handle(url.ToString());
            }
        }
    }
}
