// Stand-in for the phone: does Android's part for the Android head on this machine. It creates
// MainActivity, runs its lifecycle, pumps the main-thread queue, prints the shown page after each
// command and reads the commands tap N, type N text, pick N item, swipe N, back and quit from standard input.
// Launcher --server URL [--data folder] [--biometric Fingerprint|Face]  (or VALSANIX_SERVER, VALSANIX_DATA, VALSANIX_BIOMETRIC)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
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
            Console.WriteLine("Commands: tap N, type N text, pick N item, swipe N, back, quit");

            Looper.PrepareMainLooper();
            Dialog.Install(Screen);
            // Scripts that read the shown page's document get its body (there is no script engine).
            var evaluator = Android.Webkit.WebView.JavaScriptEvaluator;
            Android.Webkit.WebView.JavaScriptEvaluator = (view, script) =>
                script == "document.body == null" ? "false"
                : script == "document.body.innerHTML" ? Newtonsoft.Json.JsonConvert.SerializeObject(Regex.Match(view.PageContent ?? string.Empty, "(?is)<body[^>]*>(.*)</body>").Groups[1].Value)
                : evaluator?.Invoke(view, script);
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
                    Run(line.Trim(), activity);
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

        private static void Run(string line, MainActivity activity)
        {
            var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1 && words[0] == "back")
            {
                activity.OnBackPressed();
                return;
            }

            if (words.Length < 2 || !int.TryParse(words[1], out var number) || number < 1 || number > shown.Count)
            {
                throw new ArgumentException("commands: tap N, type N text, pick N item, swipe N, back, quit (N from the screen)");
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
            Console.Write(text);
            printed = text;
            shown = Screen.Targets;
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
