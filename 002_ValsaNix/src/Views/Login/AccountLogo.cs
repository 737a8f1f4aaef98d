using System;
using System.IO;
using Xamarin.Forms;

namespace ValsaNix.Views.Login
{
    /// <summary>
    /// An image showing an account's own picture, given as Base64, or ImageSource while the
    /// account has none.
    /// </summary>
    public class AccountLogo : Image
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(AccountLogo), null,
                                    propertyChanged: (bindable, oldValue, newValue) => ((AccountLogo)bindable).UpdateSource());

        public static readonly BindableProperty ImageBase64Property =
            BindableProperty.Create(nameof(ImageBase64), typeof(string), typeof(AccountLogo), null,
                                    propertyChanged: (bindable, oldValue, newValue) => ((AccountLogo)bindable).UpdateSource());

        public AccountLogo()
        {
            Aspect = Aspect.AspectFit;
        }

        /// <summary>
        /// Gets or sets the image shown when ImageBase64 is empty.
        /// </summary>
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        /// <summary>
        /// Gets or sets the account's picture as Base64.
        /// </summary>
        public string ImageBase64
        {
            get => (string)GetValue(ImageBase64Property);
            set => SetValue(ImageBase64Property, value);
        }

        private void UpdateSource()
        {
            if (string.IsNullOrEmpty(ImageBase64))
            {
                Source = ImageSource;
                return;
            }

            var bytes = Convert.FromBase64String(ImageBase64);
            Source = Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(bytes));
        }
    }
}
