using System;
using System.Runtime.CompilerServices;
using Plugin.DownloadManager.Abstractions;
using Splat;
using ValsaNix.Droid;
using ValsaNix.Extensions;
using ValsaNix.Navigation;
using ValsaNix.Views.LandingPage;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Tests.Droid
{
    public class MainActivityTests
    {
        /// <summary>
        /// Xamarin.Forms reads the [assembly: Dependency] registrations once, from the assemblies loaded when it
        /// is first asked for a service; on a device the Android head is loaded by then, so here it is loaded
        /// with the tests.
        /// </summary>
        [ModuleInitializer]
        internal static void LoadAndroidHead() => GC.KeepAlive(typeof(MainActivity));

        /// <summary>
        /// Android creates MainActivity and runs its start; with no account stored the landing page is shown,
        /// drawn by a renderer, and the services of App and of the Android head are registered.
        /// </summary>
        [Fact]
        public void StartShowsTheLandingPageWithTheServicesRegistered()
        {
            using (var phone = new Phone())
            {
                Assert.True(phone.Until(() => phone.Shown is LandingPageView));
                Assert.NotNull(Platform.GetRenderer(phone.Shown));
                Assert.NotNull(Locator.Current.GetService<INavigationService>());
                Assert.IsType<ValsaNix.Droid.Implementation.TextMeasure>(Locator.Current.GetService<ITextMeasure>());
                Assert.IsType<ValsaNix.Droid.Implementation.ServiceDownloadManager>(Locator.Current.GetService<IDownloadManager>());
            }
        }
    }
}
