using System.Threading.Tasks;

namespace ValsaNix.Navigation
{
    /// <summary>
    /// Describes a view that will use an <see cref="INavigationModel"/> as <see cref="ViewModel"/>
    /// </summary>
    public interface INavigationView<TViewModel> 
        where TViewModel : INavigationModel
    {
        /// <summary>
        /// The <see cref="INavigationModel"/> driving the behavior of the View 
        /// </summary>
        TViewModel ViewModel { get; set; }

        /// <summary>
        /// This method is called once on Appearance of the hosting <see cref="Xamarin.Forms.Page"/>
        /// </summary>
        Task Initialize();
    }
}
