using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValsaNix.Navigation
{
    /// <summary>
    /// Handles navigation between registered <see cref="INavigationModel"/>s
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Makes the <see cref="INavigationModel"/> determine his destination through navigation and changes currently displayed <see cref="INavigationView{TViewModel}"/>
        /// </summary>
        Task NavigateTo<TViewModel>(TViewModel viewModel) where TViewModel : INavigationModel;

        /// <summary>
        /// Makes the <see cref="INavigationModel"/> determine his destination through back navigation and changes currently displayed <see cref="INavigationView{TViewModel}"/>
        /// </summary>
        Task NavigateBackFrom<TViewModel>(TViewModel viewModel) where TViewModel : INavigationModel;

        /// <summary>
        /// Uses the <see cref="INavigationModel"/>'s destination to return a respecive <see cref="Xamarin.Forms.Page"/>
        /// </summary>
        Task<Page> CreatePage<TViewModel>(TViewModel viewModel) where TViewModel : INavigationModel;

        /// <summary>
        /// Registers a <see cref="INavigationView{TViewModel}"/> together with <see cref="INavigationModel"/> so that one will be returned by CreatePage when the other is given
        /// </summary>
        void Register<TView, TViewModel>()
            where TView : INavigationView<TViewModel>
            where TViewModel : INavigationModel;
    }
}
