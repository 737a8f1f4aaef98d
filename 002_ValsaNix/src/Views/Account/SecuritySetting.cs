/*
 * Draws one selectable security option as a row of an icon, a title over a description, and a
 * check mark. Changing Type, IsSelected or IsUniversalImage reruns UpdateView, which rebuilds the
 * texts, image and check mark from the current values, so the three can be set in any order. A tap
 * anywhere on the row runs Command with Type as its parameter, so one command can serve a whole
 * group of options.
 */
using System.Windows.Input;
using VelreBex.Resx;
using Xamarin.Forms;

namespace ValsaNix.Views.Account
{
    /// <summary>
    /// One choice of account security: an image, the name and description of its type and a check
    /// mark while selected. Tapping it runs Command.
    /// </summary>
    public class SecuritySetting : ContentView
    {
        /// <summary>
        /// How an account is secured at login.
        /// </summary>
        public enum SettingType
        {
            /// <summary>The stored password is used without asking.</summary>
            Default,
            /// <summary>A fingerprint unlocks the stored password.</summary>
            Touch,
            /// <summary>Face recognition unlocks the stored password.</summary>
            Face,
            /// <summary>The password is asked at every login.</summary>
            Password
        }

        /// <summary>
        /// Selection only toggles the check mark's visibility, but it still reruns the full
        /// UpdateView.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SecuritySetting), false,
                                    propertyChanged: (bindable, oldValue, newValue) => ((SecuritySetting)bindable).UpdateView());

        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(SettingType), typeof(SecuritySetting), SettingType.Default,
                                    propertyChanged: (bindable, oldValue, newValue) => ((SecuritySetting)bindable).UpdateView());

        public static readonly BindableProperty IsUniversalImageProperty =
            BindableProperty.Create(nameof(IsUniversalImage), typeof(bool), typeof(SecuritySetting), false,
                                    propertyChanged: (bindable, oldValue, newValue) => ((SecuritySetting)bindable).UpdateView());

        /// <summary>
        /// This property has no change callback, because the tap reads Command only when it
        /// happens; while it is null a tap does nothing.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SecuritySetting));

        private readonly Image image = new Image { WidthRequest = 30, HeightRequest = 30, VerticalOptions = LayoutOptions.Center };
        private readonly Label titleLabel = new Label { FontSize = 17 };
        private readonly Label descriptionLabel = new Label { FontSize = 13 };
        /// <summary>
        /// The check mark image never changes; UpdateView only shows or hides it.
        /// </summary>
        private readonly Image checkMark = new Image { Source = "SecurityCheckmark", WidthRequest = 22, VerticalOptions = LayoutOptions.Center };

        public SecuritySetting()
        {
            titleLabel.SetDynamicResource(Label.TextColorProperty, "BackgroundLegibilTextColor");
            descriptionLabel.SetDynamicResource(Label.TextColorProperty, "BackgroundColorLegibilGreyTextColor");

            var texts = new StackLayout { Spacing = 2, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { titleLabel, descriptionLabel } };
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 8),
                Spacing = 12,
                Children = { image, texts, checkMark }
            };
            // The tap passes Type rather than the view, so the command learns which option was
            // chosen. The ?. skips the call while Command is unset.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Command?.Execute(Type)) });

            // Runs once with the defaults, so a row whose properties are never set still shows the
            // no-security texts and image and no check mark.
            UpdateView();
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public SettingType Type
        {
            get => (SettingType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether touch and face show one platform-neutral
        /// biometric image.
        /// </summary>
        public bool IsUniversalImage
        {
            get => (bool)GetValue(IsUniversalImageProperty);
            set => SetValue(IsUniversalImageProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        private void UpdateView()
        {
            // Default and any value other than Touch, Face or Password fall through to the
            // no-security texts.
            switch (Type)
            {
                case SettingType.Touch:
                    titleLabel.Text = AppResources.Settings_Security_TouchID;
                    descriptionLabel.Text = AppResources.Settings_SecurityDescription_TouchID;
                    break;
                case SettingType.Face:
                    titleLabel.Text = AppResources.Settings_Security_FaceID;
                    descriptionLabel.Text = AppResources.Settings_SecurityDescription_FaceID;
                    break;
                case SettingType.Password:
                    titleLabel.Text = AppResources.Settings_Security_Password;
                    descriptionLabel.Text = AppResources.Settings_SecurityDescription_Password;
                    break;
                default:
                    titleLabel.Text = AppResources.Settings_Security_NoSecurity;
                    descriptionLabel.Text = AppResources.Settings_SecurityDescription_NoSecurity;
                    break;
            }

            var isBiometric = Type == SettingType.Touch || Type == SettingType.Face;
            // Touch and Face share the biometric image only when IsUniversalImage is set.
            // Otherwise the image name is built from the enum name: Face gives SecurityFace, and
            // Password gives SecurityPassword.
            image.Source = isBiometric && IsUniversalImage ? "SecurityBiometric" : "Security" + Type;
            checkMark.IsVisible = IsSelected;
        }
    }
}
