using System;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using ValsaNix.Models.Account;
using Xamarin.Forms;

namespace ValsaNix.Extensions
{
    /// <summary>
    /// Allows you to more easily bind to AsyncCommands
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private readonly Func<object, Task> function;
        private readonly IXamarinFormsDevice formsDevice;
        private bool isEnabled = true;

        public bool DisableDuringExecution { get; set; } = true;

        public AsyncCommand(Func<object, Task> function, IXamarinFormsDevice formsDevice = null)
        {
            this.function = function;
            this.formsDevice = formsDevice ?? new FormsDeviceWrapper();
        }

        public AsyncCommand(Func<Task> function, IXamarinFormsDevice formsDevice = null)
        {
            this.function = _ => function.Invoke();
            this.formsDevice = formsDevice ?? new FormsDeviceWrapper();
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// IsEnabled will return false if the button isn't enabled
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                // Raised on every set, even when the value is unchanged.
                CanExecuteChanged?.Invoke(this, new EventArgs());
            }
        }

        public bool CanExecute(object parameter) => IsEnabled;

        public void Execute(object parameter)
        {
            // Disabled before dispatching, so CanExecute already reports false while the action
            // waits for the main thread. Execute itself does not check IsEnabled.
            if (DisableDuringExecution)
                IsEnabled = false;

            formsDevice.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await function(parameter);
                }
                finally
                {
                    // The flag is read again after the await, so changing it mid-run decides whether
                    // the button comes back. Re-enabling runs even if the function throws.
                    if (DisableDuringExecution)
                        IsEnabled = true;
                }
            });
        }
    }
}
