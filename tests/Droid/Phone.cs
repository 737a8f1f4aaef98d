using System;
using System.IO;
using Android.OS;
using Stubs.Server;
using ValsaNix.Droid;
using Xamarin.Forms;

namespace Tests.Droid
{
    /// <summary>
    /// The program as Android starts it on the stand-in: MainActivity created and resumed over a fresh data
    /// folder, with the demo account pointed at a replacement server on a free local port, as the launcher does.
    /// </summary>
    internal sealed class Phone : IDisposable
    {
        private readonly DirectoryInfo data = Directory.CreateTempSubdirectory();

        public Phone()
        {
            System.Environment.SetEnvironmentVariable("VALSANIX_DATA", this.data.FullName);
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.data.FullName);
            Akavache.BlobCache.Shutdown().Wait();
            this.Server.Start();
            Xamarin.Essentials.Preferences.Set("zalvonix.demo_server_url", this.Server.Url.ToString());
            Looper.PrepareMainLooper();
            this.Start();
        }

        public ReplacementServer Server { get; } = new ReplacementServer();

        public MainActivity Activity { get; private set; }

        public Page Shown => this.Activity.ShownPage;

        /// <summary>
        /// Pumps the main-thread queue until the condition holds; false after the timeout.
        /// </summary>
        public bool Until(Func<bool> condition, int seconds = 20)
        {
            return Looper.MainLooper.RunUntil(condition, TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Closes the program and starts it again over the same data folder.
        /// </summary>
        public void Restart()
        {
            this.Close();
            this.Start();
        }

        public void Dispose()
        {
            this.Close();
            // The program's connection checks stop with it, so none reaches the next test's server.
            (Application.Current?.MainPage?.BindingContext as ValsaNix.ViewModels.AppShellViewModel)?.Server?.ConnectionHandler.Stop();
            this.Server.Dispose();
            // A closed program leaves the library marked as in the background; the next test starts as a new process would.
            VelreBex.VelreBex.IsInBackground = false;
            System.Environment.SetEnvironmentVariable("VALSANIX_DATA", null);
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    this.data.Delete(true);
                    return;
                }
                catch (IOException) when (attempt < 10)
                {
                    // A download the closed program started may still be writing its file.
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        private void Start()
        {
            Application.Current = null;
            ValsaNix.ViewModels.Login.LoginViewModel.IsInitalAutoLoginAttempt = true;
            this.Activity = new MainActivity();
            this.Activity.PerformCreate(null);
            this.Activity.PerformResume();
        }

        private void Close()
        {
            this.Activity.PerformPause();
            this.Activity.PerformDestroy();
        }
    }
}
