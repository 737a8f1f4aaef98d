namespace ValsaNix.Droid
{
    using Android.App;
    using Android.Content;
    using ValsaNix.Helpers;
    using Splat;

    /// <summary>
    /// This activity only passes the intent's data URI to the registered IUrlSchemeHandler and then
    /// closes.
    /// </summary>
    [Activity(Label = "CloudUrlHandler")]
    public class CloudUrlHandler : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
           
            // Find the URI and handle it.
            var uri = this.Intent.Data;

            // Use uri
            var handler = Locator.Current.GetService<IUrlSchemeHandler>();

            // When there is no data, nothing is passed on, but the activity still finishes.
            if (uri != null)
            {
                handler.Handle(uri.ToString());
            }

            // It shows nothing itself: the app's activity shows the item.
            this.Finish();
        }
    }
}
