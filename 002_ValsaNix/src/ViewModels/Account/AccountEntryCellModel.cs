using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using VelreBex.Resx;
using ValsaNix.Models.Validation;
using PropertyChanged;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// A titled text entry cell whose value is checked against its validation rules. Validation
    /// runs on demand, and on every change of the value once auto validation is switched on.
    /// </summary>
    public class AccountEntryCellModel : ITableCellModel, IValidatable<string>, INotifyPropertyChanged
    {
        public AccountEntryCellModel()
        {
            AutoValidateCommand = new Command(async () => await ToggleAutoValidate());
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        public string AutomationId { get; set; }

        /// <inheritdoc />
        public string Title { get; set; }

        public string Placeholder { get; set; }

        /// <summary>
        /// Gets or sets the entered text; with auto validation on, each change is validated.
        /// </summary>
        public string Value { get; set; }

        public bool IsPassword { get; set; }

        public Keyboard Keyboard { get; set; } = Keyboard.Default;

        /// <summary>
        /// Gets or sets a value indicating whether every change of the value is validated at once.
        /// </summary>
        public bool AutoValidate { get; set; }

        /// <summary>
        /// Asks the user to switch auto validation on or off; a cell without rules ignores it.
        /// </summary>
        public ICommand AutoValidateCommand { get; }

        /// <inheritdoc />
        public bool HasValidationError { get; private set; }

        /// <inheritdoc />
        public List<IValidationRule<string>> Validations { get; } = new List<IValidationRule<string>>();

        /// <inheritdoc />
        public List<string> Errors { get; private set; } = new List<string>();

        /// <inheritdoc />
        public List<IValidationRule<string>> ViolatedRules { get; private set; } = new List<IValidationRule<string>>();

        /// <summary>
        /// Gets the icon shown beside the entry: none for a cell without rules, otherwise the
        /// validation error or the auto validation state.
        /// </summary>
        [DependsOn(nameof(HasValidationError), nameof(AutoValidate))]
        public ImageSource StateIcon
        {
            get
            {
                if (Validations.Count == 0)
                {
                    return null;
                }

                if (HasValidationError)
                {
                    return "ValidationError";
                }

                return AutoValidate ? "ValidationOn" : "ValidationOff";
            }
        }

        /// <inheritdoc />
        public bool Validate()
        {
            ViolatedRules = Validations.Where(rule => !rule.Check(Value)).ToList();
            Errors = ViolatedRules.Select(rule => rule.ValidationMessage).ToList();
            HasValidationError = ViolatedRules.Count > 0;
            return !HasValidationError;
        }

        private void OnValueChanged()
        {
            if (AutoValidate)
            {
                Validate();
            }
        }

        private async Task ToggleAutoValidate()
        {
            if (Validations.Count == 0)
            {
                return;
            }

            var confirmed = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
            {
                Title = AppResources.Account_AutoValidation_Title,
                Message = AutoValidate ? AppResources.Account_AutoValidation_Disable_Message : AppResources.Account_AutoValidation_Enable_Message,
                OkText = AutoValidate ? AppResources.Account_AutoValidation_Confirm_Disable : AppResources.Account_AutoValidation_Confirm_Enable,
                CancelText = AppResources.Account_AutoValidation_Cancel
            });

            if (!confirmed)
            {
                return;
            }

            AutoValidate = !AutoValidate;
            if (AutoValidate)
            {
                Validate();
            }
        }
    }
}
