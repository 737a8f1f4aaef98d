/*
 * Supplies the platform and system-resource services that Xamarin.Forms needs to build pages,
 * navigate and bind inside a test process. Start must run before a test builds any page. The
 * calling thread counts as the main thread, and queued actions run at once, inline. Features that
 * need a device, such as timers, tickers, streams and opening links, throw NotSupportedException.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Tests.App
{
    /// <summary>
    /// The least Xamarin.Forms needs to run pages without a device: the calling thread is the main thread and an
    /// application with no system styles is current.
    /// </summary>
    internal sealed class FormsTestPlatform : IPlatformServices, ISystemResourcesProvider
    {
        /// <summary>
        /// The services are registered before the Application is created, because the Application's
        /// constructor fetches ISystemResourcesProvider from DependencyService. Each call replaces
        /// the Application, so every test starts with no main page.
        /// </summary>
        public static void Start()
        {
            Device.PlatformServices = new FormsTestPlatform();
            DependencyService.Register<ISystemResourcesProvider, FormsTestPlatform>();
            Application.Current = new Application();
        }

        /// <summary>
        /// No call ever needs marshalling, so Forms runs work directly on the test thread.
        /// </summary>
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        /// <summary>
        /// Runs the action synchronously before returning, so the effects of any queued work are
        /// visible as soon as the awaited call ends.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// Both hash methods return the input unchanged.
        /// </summary>
        public string GetHash(string input) => input;

        public string GetMD5Hash(string input) => input;

        /// <summary>
        /// The same size for every named size and element type.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Native measuring always gives a zero size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        /// <summary>
        /// Animations and other work driven by a ticker are not supported here.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();
    }
}
