/*
 * Runs a scheduled Android job that fetches items on a background task, posts one local
 * notification per fetched item and then logs out of the fetch session. OnStartJob starts
 * FetchItems on the thread pool and calls JobFinished once it completes, with no retry. When an
 * exception is thrown and the fetch object is set, FetchItems still calls Logout from the catch
 * block. The extension class builds a JobInfo.Builder for a given JobService type and job id.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Runtime;
using VelreBex.Model.Item;
using ValsaNix.BackgroundFetch;
using ValsaNix.Droid.Notification;
using ValsaNix.Models.Notification;
using Splat;

namespace ValsaNix.Droid.BackgroundFetch
{
    [Service(Name = "com.zalvonix.mobile.BackgroundFetchJobService", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class BackgroundFetchJobService : JobService, IEnableLogger
    {
        private ValsaNix.BackgroundFetch.BackgroundFetch backgroundFetch;
        
        public override bool OnStartJob(JobParameters @params)
        {
            Task.Run(async () =>
            {
                this.Log().Info("Perform Background Fetch");
                await this.FetchItems();
                // The job is periodic: done for this period, no retry.
                this.JobFinished(@params, false);
            });
            // Returning true tells the system the work goes on elsewhere, so the job stays active
            // until JobFinished is called.
            return true;
        }

        public override bool OnStopJob(JobParameters @params)
        {
            // False means the system does not reschedule the job when it stops it early.
            return false;
        }

        public async Task FetchItems()
        {
            try
            {
                this.backgroundFetch = new ValsaNix.BackgroundFetch.BackgroundFetch();
                var items = await this.backgroundFetch.Fetch();
                new ValsaNix.Droid.Notification.Notification(this).Send(NotificationModel.GetNotificationList(items));
                this.Log().Info("Call Log out");
                this.backgroundFetch.Logout();
            }
            catch (Exception ex)
            {
                this.Log().Info("Error: {0}", ex.Message);

                if (this.backgroundFetch != null)
                {
                    this.Log().Info("Call Log out");
                    this.backgroundFetch.Logout();
                }
            }
        }
    }

    public static class JobSchedulerHelpers
    {
        public static JobInfo.Builder CreateJobBuilderUsingJobId<T>(this Context context, int jobId) where T : JobService
        {
            // The scheduler needs the Java class of the service, so the managed type is mapped to
            // it.
            var javaClass = Java.Lang.Class.FromType(typeof(T));
            var name = new ComponentName(context, javaClass);
            var builder = new JobInfo.Builder(jobId, name);
            return builder;
        }
    }
}
