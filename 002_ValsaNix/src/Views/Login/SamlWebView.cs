/*
 * A WebView with a bindable predicate that decides whether a URI may be loaded.
 */
using System;
using Xamarin.Forms;

namespace ValsaNix.Views.Login
{
    public class SamlWebView : WebView
    {
        /// <summary>
        /// Being bindable lets XAML bind the predicate, for example to a view model's ShouldLoad.
        /// </summary>
        public static readonly BindableProperty ShouldLoadUriProperty = BindableProperty.Create(nameof(ShouldLoadUri), typeof(Func<Uri, bool>), typeof(SamlWebView));

        public Func<Uri, bool> ShouldLoadUri
        {
            get => (Func<Uri, bool>) GetValue(ShouldLoadUriProperty);
            set
            {
                // Setting an equal delegate is ignored, with no store and no notification.
                if (object.Equals(ShouldLoadUri, value))
                    return;
                SetValue(ShouldLoadUriProperty, value);
                OnPropertyChanged(nameof(ShouldLoadUri));
            }
        }
    }
}
