// Stand-in for the phone: does Android's part for the Android head on this machine. It creates
// MainActivity, runs its lifecycle, pumps the main-thread queue, prints the shown page after each
// command and reads the commands tap N, type N text, pick N item, swipe N, back, open URI, job and quit from
// standard input; the activities started, addresses handed to the browser, notifications posted and toasts shown
// are printed as they come.
// Launcher --server URL [--data folder] [--biometric Fingerprint|Face]  (or VALSANIX_SERVER, VALSANIX_DATA, VALSANIX_BIOMETRIC)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App.Job;
using NotificationManager = Android.App.NotificationManager;
using Android.Content;
using Android.Widget;
using Looper = Android.OS.Looper;
using ValsaNix.Droid;
using Xamarin.Forms;

namespace Stubs.Launcher
{
    public static class Program
    {
        private static readonly Screen Screen = new Screen();
        private static readonly BlockingCollection<string> Input = new BlockingCollection<string>();
        private static IReadOnlyList<Target> shown = new List<Target>();
        private static string printed;
        private static int activities;
        private static int browsed;
        private static int toasts;
        private static readonly HashSet<int> notifications = new HashSet<int>();

        public static int Main(string[] args)
        {
            var server = Environment.GetEnvironmentVariable("VALSANIX_SERVER");
            var data = Environment.GetEnvironmentVariable("VALSANIX_DATA");
            var biometric = Environment.GetEnvironmentVariable("VALSANIX_BIOMETRIC");
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                server = args[i] == "--server" ? args[i + 1] : server;
                data = args[i] == "--data" ? args[i + 1] : data;
                biometric = args[i] == "--biometric" ? args[i + 1] : biometric;
            }

            // A phone with a biometric sensor (Fingerprint or Face) recognises its user.
            if (!string.IsNullOrEmpty(biometric))
            {
                Plugin.Fingerprint.CrossFingerprint.AuthenticationType = Enum.Parse<Plugin.Fingerprint.Abstractions.AuthenticationType>(biometric, true);
                Plugin.Fingerprint.CrossFingerprint.Authenticator = reason =>
                {
                    Console.WriteLine($"({biometric}: {reason} - recognised)");
                    return Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.Succeeded;
                };
            }

            if (string.IsNullOrEmpty(server) || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: Launcher --server URL-of-the-replacement-server [--data folder] [--biometric Fingerprint|Face]");
                return 1;
            }

            // The app's files (preferences, secure storage, caches) go to the data folder; the demo
            // account signs in to the replacement server.
            data = string.IsNullOrEmpty(data) ? Path.Combine(Path.GetTempPath(), "valsanix-" + Guid.NewGuid().ToString("N")) : Path.GetFullPath(data);
            Environment.SetEnvironmentVariable("VALSANIX_DATA", data);
            // As on Android, the local application data folder (where the app's logs go) is the app's folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Xamarin.Essentials.Preferences.Set("zalvonix.demo_server_url", server);
            Console.WriteLine($"Stand-in phone. Server URL for new accounts: {server}  (data: {data})");
            Console.WriteLine("Commands: tap N, type N text, pick N item, swipe N, back, open URI, job, quit");

            Looper.PrepareMainLooper();
            Dialog.Install(Screen);
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Input.Add(line);
                }

                Input.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            var activity = new MainActivity();
            activity.PerformCreate(null);
            activity.PerformResume();
            Show(Settle());
            while (!activity.IsFinishing)
            {
                var line = Next();
                if (line == null || line.Trim() == "quit")
                {
                    break;
                }

                if (line.Trim().Length == 0)
                {
                    continue;
                }

                try
                {
                    activity = Run(line.Trim(), activity);
                }
                catch (Exception exception)
                {
                    Console.WriteLine("! " + exception.Message);
                }

                Show(Settle());
            }

            Console.WriteLine(activity.IsFinishing ? "(the app has closed)" : "(quit)");
            activity.PerformPause();
            activity.PerformDestroy();
            Pump(TimeSpan.FromMilliseconds(200), () => false);
            return 0;
        }

        private static MainActivity Run(string line, MainActivity activity)
        {
            var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1 && words[0] == "back")
            {
                activity.OnBackPressed();
                return activity;
            }

            if (words.Length == 2 && words[0] == "open")
            {
                // A link opened on the phone: Android starts the app's activity with the link as its data.
                activity.PerformPause();
                var opened = new MainActivity { Intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(words[1])) };
                opened.PerformCreate(null);
                opened.PerformResume();
                return opened;
            }

            if (words.Length == 1 && words[0] == "job")
            {
                // The scheduled jobs' time has come: Android runs each.
                var scheduler = (JobScheduler)activity.GetSystemService(Context.JobSchedulerService);
                foreach (var job in scheduler.AllPendingJobs)
                {
                    Console.WriteLine("(job " + job.Id + " runs)");
                    scheduler.RunJob(job.Id);
                }

                return activity;
            }

            if (words.Length < 2 || !int.TryParse(words[1], out var number) || number < 1 || number > shown.Count)
            {
                throw new ArgumentException("commands: tap N, type N text, pick N item, swipe N, back, open URI, job, quit (N from the screen)");
            }

            var target = shown[number - 1];
            var action = words[0] == "tap" ? target.Tap
                : words[0] == "type" && target.Type != null ? () => target.Type(words.Length > 2 ? words[2] : string.Empty)
                : words[0] == "pick" && target.Pick != null && words.Length > 2 ? () => target.Pick(words[2])
                : words[0] == "swipe" ? target.Swipe
                : (Action)null;
            if (action == null)
            {
                throw new ArgumentException($"[{number}] does not take {words[0]}");
            }

            action();
            return activity;
        }

        /// <summary>
        /// Waits for the next command while the app runs, showing the screen again when it changes.
        /// </summary>
        private static string Next()
        {
            var last = printed;
            while (true)
            {
                if (Input.TryTake(out var line))
                {
                    if (Console.IsInputRedirected)
                    {
                        Console.WriteLine("> " + line);
                    }

                    return line;
                }

                if (Input.IsCompleted)
                {
                    return null;
                }

                Pump(TimeSpan.FromMilliseconds(300), () => Input.Count > 0 || Input.IsCompleted);
                var text = Render();
                if (text != printed && text == last)
                {
                    Show(text);
                }

                last = text;
            }
        }

        /// <summary>
        /// Runs the app until the screen has stayed the same for a moment (at most a few seconds).
        /// </summary>
        private static string Settle()
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            string last = null;
            var stable = 0;
            while (true)
            {
                Pump(TimeSpan.FromMilliseconds(200), () => false);
                var text = Render();
                stable = text == last ? stable + 1 : 0;
                last = text;
                if (stable >= 2 || DateTime.UtcNow > end)
                {
                    return text;
                }
            }
        }

        private static string Render()
        {
            var main = Application.Current?.MainPage;
            return Screen.Render(main?.Navigation.ModalStack.LastOrDefault() ?? main, Dialog.Current);
        }

        private static void Show(string text)
        {
            Happened();
            Console.Write(text);
            printed = text;
            shown = Screen.Targets;
        }

        /// <summary>
        /// Prints what the app did outside its pages since the last look: activities started (another app asked to
        /// show something), addresses handed to the browser, notifications posted, toasts shown.
        /// </summary>
        private static void Happened()
        {
            lock (Context.StartedActivities)
            {
                Context.StartedActivities.Skip(activities).ToList().ForEach(intent => Console.WriteLine("(activity started: " + intent + ")"));
                activities = Context.StartedActivities.Count;
            }

            lock (Xamarin.Essentials.Browser.OpenedUris)
            {
                Xamarin.Essentials.Browser.OpenedUris.Skip(browsed).ToList().ForEach(uri => Console.WriteLine("(browser: " + uri + ")"));
                browsed = Xamarin.Essentials.Browser.OpenedUris.Count;
            }

            var manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
            lock (manager.Notifications)
            {
                manager.Notifications.Where(posted => notifications.Add(posted.Key)).ToList().ForEach(posted => Console.WriteLine("(notification: " + posted.Value.ContentTitle + " · " + posted.Value.ContentText + ")"));
            }

            Toast.Shown.Skip(toasts).ToList().ForEach(toast => Console.WriteLine("(toast: " + toast + ")"));
            toasts = Toast.Shown.Count;
        }

        /// <summary>
        /// Pumps the main-thread queue; an exception the app lets through is printed, as a crash report would be.
        /// </summary>
        private static void Pump(TimeSpan time, Func<bool> until)
        {
            var end = DateTime.UtcNow + time;
            while (DateTime.UtcNow < end)
            {
                try
                {
                    if (Looper.MainLooper.RunUntil(until, end - DateTime.UtcNow))
                    {
                        return;
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine("! the app threw: " + exception);
                }
            }
        }
    }
}
