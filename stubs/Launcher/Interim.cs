// Interim: until the Android head compiles, a minimal activity that starts the app the way MainActivity does.
using System.Globalization;
using Android.OS;
using VelreBex.Resx;
using Xamarin.Forms;

namespace ValsaNix.Droid
{
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            DependencyService.RegisterSingleton<ILocalize>(new Localize());
            this.LoadApplication(new App());
        }

        private sealed class Localize : ILocalize
        {
            public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

            public void SetLocale(CultureInfo ci)
            {
            }
        }
    }
}
