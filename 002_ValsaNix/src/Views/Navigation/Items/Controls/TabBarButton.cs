/*
 * A button that switches its image between two file names as `IsEnabled` changes.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    public class TabBarButton : CustomButton
    {
        private string _activatedImage;
        private string _deactivatedImage;

        public TabBarButton()
        {
            // Reacts only to `IsEnabled` changes. If the image name for the new state is null,
            // `Source` stays as it was. Setting an image name does not update `Source` until the
            // next `IsEnabled` change.
            PropertyChanged += (obj, args) =>
            {
                if (args.PropertyName == nameof(IsEnabled))
                {
                    // The converter turns the stored file name string into an image source.
                    var converter = new ImageSourceConverter();
                    if (IsEnabled && ActivatedImage != null)
                        Source = (FileImageSource) converter.ConvertFromInvariantString(ActivatedImage);
                    else if (!IsEnabled && DeactivatedImage != null)
                        Source = (FileImageSource) converter.ConvertFromInvariantString(DeactivatedImage);
                }
            };
        }

        public string DeactivatedImage
        {
            get => _deactivatedImage;
            set
            {
                // An equal string (ordinal comparison) returns early without raising a change
                // notification.
                if (string.Equals(_deactivatedImage, value)) return;
                _deactivatedImage = value;
                OnPropertyChanged();
            }
        }

        public string ActivatedImage
        {
            get => _activatedImage;
            set
            {
                if (string.Equals(_activatedImage, value)) return;
                _activatedImage = value;
                OnPropertyChanged();
            }
        }
    }
}
