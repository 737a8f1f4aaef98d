using System.ComponentModel;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;
using static ValsaNix.Views.Account.SecuritySetting;

namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// Cell model for choosing how an account is secured at login: no check, biometrics (touch
    /// or face, as the device offers) or the password. Exactly one choice is selected.
    /// </summary>
    public class AccountSecurityCellModel : ITableCellModel, INotifyPropertyChanged
    {
        private AccountSecurityCellModel()
        {
            DefaultOption = CreateOption(SettingType.Default);
            BioOption = CreateOption(SettingType.Touch);
            BioOption.IsEnabled = false;
            PasswordOption = CreateOption(SettingType.Password);
            UpdateOptions();
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        public AccountSecurityOptionModel DefaultOption { get; }

        /// <summary>
        /// Gets the biometric choice; it is enabled once the device reports a sensor, and its type
        /// follows the sensor.
        /// </summary>
        public AccountSecurityOptionModel BioOption { get; }

        public AccountSecurityOptionModel PasswordOption { get; }

        /// <summary>
        /// Gets a value indicating whether the choices show platform-neutral images; only iOS
        /// shows its own touch and face images.
        /// </summary>
        public bool UseUniversalImage { get; } = Device.RuntimePlatform != Device.iOS;

        /// <summary>
        /// Gets or sets the selected security type.
        /// </summary>
        public SettingType Selected { get; set; } = SettingType.Default;

        /// <summary>
        /// Creates the cell model and starts asking the device which biometric sensor it has.
        /// </summary>
        public static AccountSecurityCellModel Create()
        {
            var model = new AccountSecurityCellModel();
            model.UpdateBioOption();
            return model;
        }

        private AccountSecurityOptionModel CreateOption(SettingType type)
        {
            var option = new AccountSecurityOptionModel { Type = type };
            option.Tapped = new Command(() => Selected = option.Type);
            return option;
        }

        private void OnSelectedChanged()
        {
            UpdateOptions();
        }

        private void UpdateOptions()
        {
            DefaultOption.IsSelected = Selected == DefaultOption.Type;
            BioOption.IsSelected = Selected == SettingType.Touch || Selected == SettingType.Face;
            PasswordOption.IsSelected = Selected == PasswordOption.Type;
        }

        private async void UpdateBioOption()
        {
            if (!await CrossFingerprint.Current.IsAvailableAsync(false))
            {
                return;
            }

            var authenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
            BioOption.Type = authenticationType == AuthenticationType.Face ? SettingType.Face : SettingType.Touch;
            BioOption.IsEnabled = true;
        }
    }
}
