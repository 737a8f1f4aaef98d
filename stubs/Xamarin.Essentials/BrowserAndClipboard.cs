// Stand-in for the Xamarin.Essentials browser and clipboard: this machine has neither, so what
// the app asks of them is recorded for a test or the launcher to read.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Where a page is opened.
    /// </summary>
    public enum BrowserLaunchMode
    {
        SystemPreferred,
    }

    /// <summary>
    /// Opens pages in the system browser.
    /// </summary>
    public static class Browser
    {
        /// <summary>
        /// The addresses the app asked to open, oldest first.
        /// </summary>
        public static IList<string> OpenedUris { get; } = new List<string>();

        public static Task OpenAsync(string uri)
        {
            return OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            lock (OpenedUris)
            {
                OpenedUris.Add(uri);
            }

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The system clipboard.
    /// </summary>
    public static class Clipboard
    {
        /// <summary>
        /// The text last put on the clipboard.
        /// </summary>
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            return Task.CompletedTask;
        }
    }
}
