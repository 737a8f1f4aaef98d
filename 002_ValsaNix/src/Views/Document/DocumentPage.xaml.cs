/*
 * Xamarin.Forms page that keeps a DocumentViewModel for navigation and disposes its binding
 * context when it leaves the screen; setting ViewModel notifies only on change, and Initialize
 * completes immediately.
 */
using System;
using System.Threading.Tasks;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Document;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Document
{
    public partial class DocumentPage : INavigationView<DocumentViewModel>
    {
        private DocumentViewModel viewModel;

        public DocumentPage()
        {
            InitializeComponent();
        }

        #region INavigationView implementation

        public DocumentViewModel ViewModel
        {
            get => this.viewModel;
            set
            {
                // object.Equals tolerates null on either side, so re-assigning the same instance
                // or null raises no notification.
                if (object.Equals(this.viewModel, value))
                    return;

                this.viewModel = value;
                this.OnPropertyChanged(nameof(ViewModel));
            }
        }

        public Task Initialize()
        {
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Disposes BindingContext, not ViewModel, and only if it implements IDisposable.
        /// </summary>
        protected override void OnDisappearing()
        {
            (this.BindingContext as IDisposable)?.Dispose();
            base.OnDisappearing();
        }
    }
}
