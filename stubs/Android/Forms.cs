// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, the platform services, ExportRenderer,
// Platform and FormsAppCompatActivity, which shows the app's page and creates its renderers as Android would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: Dependency(typeof(SystemResourcesProvider))]

namespace Xamarin.Forms
{
    /// <summary>
    /// Tells Xamarin.Forms which renderer draws an element type on Android.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target)
            : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Sets the platform services, then registers every exported renderer and dependency of the loaded assemblies.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(activity);
            Device.Info = new AndroidDeviceInfo();
            // Always a phone here; Xamarin.Forms' Android Init chooses Tablet or Phone from the
            // device's smallest screen width.
            Device.SetIdiom(TargetIdiom.Phone);
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        /// <summary>
        /// Accepts flags at any time here; Xamarin.Forms' Android SetFlags throws when called after
        /// Init.
        /// </summary>
        public static void SetFlags(params string[] flags)
        {
            Device.SetFlags(flags);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The system styles of the device; the stand-in device defines none beyond the app's own.
    /// </summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Display.Main.WidthPixels, Display.Main.HeightPixels);

        public override Size ScaledScreenSize => new Size(Display.Main.WidthPixels / Display.Main.Density, Display.Main.HeightPixels / Display.Main.Density);

        public override double ScalingFactor => Display.Main.Density;
    }

    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Context context;

        public AndroidPlatformServices(Context context)
        {
            this.context = context;
        }

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here; Xamarin.Forms on Android reads the night mode of the device's
        /// configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            Looper.MainLooper.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LooperTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return this.GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Android's text sizes in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>
        /// The cancellation token is ignored here; Xamarin.Forms' Android services pass it on to
        /// the request.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return Client.GetStreamAsync(uri);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorage();
        }

        /// <summary>
        /// Hands the URI to the app that views it.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetData(global::Android.Net.Uri.Parse(uri.AbsoluteUri));
            intent.SetFlags(ActivityFlags.NewTask);
            this.context.StartActivity(intent);
        }

        public void QuitApplication()
        {
            (this.context as global::Android.App.Activity)?.Finish();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var renderer = Platform.GetRenderer(view);
            if (renderer == null)
            {
                return new SizeRequest(Size.Zero);
            }

            var density = Display.Main.Density;
            var request = renderer.GetDesiredSize(Platform.ToConstraint(widthConstraint), Platform.ToConstraint(heightConstraint));
            return new SizeRequest(
                new Size(request.Request.Width / density, request.Request.Height / density),
                new Size(request.Minimum.Width / density, request.Minimum.Height / density));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Looper.MainLooper.Post(() => this.Repeat(interval, callback), (long)interval.TotalMilliseconds);
        }

        private void Repeat(TimeSpan interval, Func<bool> callback)
        {
            if (callback())
            {
                this.StartTimer(interval, callback);
            }
        }

        private sealed class LooperTicker : Ticker
        {
            private bool enabled;

            protected override void EnableTimer()
            {
                this.enabled = true;
                Looper.MainLooper.Post(this.Tick, 16);
            }

            protected override void DisableTimer()
            {
                this.enabled = false;
            }

            private void Tick()
            {
                if (this.enabled)
                {
                    this.SendSignals();
                    Looper.MainLooper.Post(this.Tick, 16);
                }
            }
        }

        /// <summary>
        /// The app's store: a folder under the local application data.
        /// </summary>
        private sealed class IsolatedStorage : IIsolatedStorageFile
        {
            /// <summary>
            /// A folder under local application data stands in here for the .NET isolated store
            /// that Xamarin.Forms' Android services wrap.
            /// </summary>
            private static readonly string Root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "isolated");

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Path.Combine(Root, path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Path.Combine(Root, path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Path.Combine(Root, path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(Root, path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return this.OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Root);
                return Task.FromResult<Stream>(new FileStream(Path.Combine(Root, path), mode, access, share));
            }
        }
    }

    /// <summary>
    /// Renderers of elements: the one attached to an element, and creating one for an element.
    /// </summary>
    public static class Platform
    {
        private static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement bindable)
        {
            return (IVisualElementRenderer)bindable.GetValue(RendererProperty);
        }

        /// <summary>
        /// Attaches the renderer; an element with a renderer takes part in Xamarin.Forms layout.
        /// </summary>
        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
        {
            bindable.SetValue(RendererProperty, value);
            bindable.IsPlatformEnabled = value != null;
        }

        /// <summary>
        /// The renderer exported for the element's type (or its nearest base type), else one that
        /// draws the element's children; bound to the element.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context)
                ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        internal static int ToConstraint(double pixelsOrUnits)
        {
            var pixels = double.IsInfinity(pixelsOrUnits) ? int.MaxValue : pixelsOrUnits * Display.Main.Density;
            return (int)Math.Min(pixels, (1 << 30) - 1);
        }

        internal static int Exactly(double size)
        {
            return AView.MeasureSpec.MakeMeasureSpec((int)Math.Round(size), MeasureSpecMode.Exactly);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            int Channel(double value) => (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
            return new global::Android.Graphics.Color(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));
        }
    }

    public static class ContextExtensions
    {
        /// <summary>
        /// The context is ignored and the main display's density used, where Xamarin.Forms takes
        /// the density from the context's resources.
        /// </summary>
        public static float ToPixels(this Context self, double dp)
        {
            return (float)(dp * Display.Main.Density);
        }

        /// <summary>
        /// Also uses the main display's density rather than the context's resources.
        /// </summary>
        public static double FromPixels(this Context self, double pixels)
        {
            return pixels / Display.Main.Density;
        }

        /// <summary>
        /// A direct cast here, so a wrapper around an activity gives null; Xamarin.Forms follows
        /// ContextWrapper base contexts down to the activity.
        /// </summary>
        public static global::Android.App.Activity GetActivity(this Context context)
        {
            return context as global::Android.App.Activity;
        }
    }

    /// <summary>
    /// The activity that hosts a Xamarin.Forms application. Whenever the main looper goes idle it
    /// shows the page on the screen: the top modal page (else the main page), followed down through
    /// shells, navigation, flyout and tabbed pages to the page they display. Renderers are created
    /// for that page and its elements (and for the pages of the other tabs, which Android keeps
    /// ready) and laid out over the screen; pages that leave the screen disappear and pages that
    /// come on it appear. Lifecycle and back button go to the application.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private ViewGroup root;
        private bool started;
        private List<Page> shownPages = new List<Page>();

        /// <summary>
        /// The page on the screen.
        /// </summary>
        public Page ShownPage => Displayed(this.TopPage);

        /// <summary>
        /// The view that holds the renderer of the shown page.
        /// </summary>
        public AView ContentView => this.root;

        private Page TopPage => this.application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? this.application?.MainPage;

        public override void OnBackPressed()
        {
            if (this.TopPage?.SendBackButtonPressed() != true)
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// The page is shown from the main looper's idle event into a FrameLayout; this activity
        /// derives from Activity, not from AppCompatActivity as in Xamarin.Forms.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.root = new global::Android.Widget.FrameLayout(this);
            Looper.MainLooper.Idle += this.OnIdle;
        }

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            application.PropertyChanged += this.OnApplicationPropertyChanged;
            this.Show();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (this.started)
            {
                this.application?.SendResume();
            }
            else
            {
                this.started = true;
                this.application?.SendStart();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            this.application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Looper.MainLooper.Idle -= this.OnIdle;
            if (this.application != null)
            {
                this.application.PropertyChanged -= this.OnApplicationPropertyChanged;
            }

            this.root?.RemoveAllViews();
        }

        /// <summary>
        /// As Android's platform does when it is given a new main page, the modal pages shown over
        /// the old one go.
        /// </summary>
        private void OnApplicationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var navigation = this.application.MainPage?.Navigation;
            while (e.PropertyName == nameof(Application.MainPage) && navigation?.ModalStack.Count > 0)
            {
                navigation.PopModalAsync(false);
            }
        }

        private void OnIdle(object sender, EventArgs e)
        {
            this.Show();
        }

        private static Page Displayed(Page page)
        {
            switch (page)
            {
                case Shell shell:
                    (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
                    return shell.CurrentPage == null ? shell : Displayed(shell.CurrentPage);
                case FlyoutPage flyout:
                    return Displayed(flyout.IsPresented ? flyout.Flyout : flyout.Detail) ?? flyout;
                case IPageContainer<Page> container:
                    return container.CurrentPage == null ? page : Displayed(container.CurrentPage);
                default:
                    return page;
            }
        }

        private static IEnumerable<Page> Tabs(Page page)
        {
            for (var parent = page?.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is TabbedPage tabbed)
                {
                    return tabbed.Children.Select(Displayed).Where(tab => tab != page);
                }
            }

            return Enumerable.Empty<Page>();
        }

        private void Show()
        {
            var page = this.ShownPage;
            if (page == null || this.root == null)
            {
                return;
            }

            // As the page renderers do when attached and detached: the pages no longer on the
            // screen disappear, then the pages newly on it appear.
            var chain = new List<Page>();
            for (Element element = page; element != null; element = element.Parent)
            {
                if (element is Page shownPage)
                {
                    chain.Add(shownPage);
                }
            }

            this.shownPages.Except(chain).ToList().ForEach(gone => ((IPageController)gone).SendDisappearing());
            chain.Except(this.shownPages).Reverse().ToList().ForEach(come => ((IPageController)come).SendAppearing());
            this.shownPages = chain;

            var display = Display.Main;
            var screen = new Rectangle(0, 0, display.WidthPixels / display.Density, display.HeightPixels / display.Density);
            foreach (var shown in new[] { page }.Concat(Tabs(page)))
            {
                var renderer = Platform.GetRenderer(shown) ?? Platform.CreateRendererWithContext(shown, this);
                shown.Layout(screen);
                if (shown == page && this.root.GetChildAt(0) != renderer.View)
                {
                    this.root.RemoveAllViews();
                    (renderer.View.Parent as ViewGroup)?.RemoveView(renderer.View);
                    this.root.AddView(renderer.View);
                }
                else if (shown != page)
                {
                    renderer.View.Measure(Platform.Exactly(display.WidthPixels), Platform.Exactly(display.HeightPixels));
                    renderer.View.Layout(0, 0, display.WidthPixels, display.HeightPixels);
                }
            }

            this.root.Measure(Platform.Exactly(display.WidthPixels), Platform.Exactly(display.HeightPixels));
            this.root.Layout(0, 0, display.WidthPixels, display.HeightPixels);
        }
    }
}
