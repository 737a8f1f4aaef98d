/*
 * Defines a compiled-XAML list view that reuses row cells while scrolling.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomListView : ListView
    {
        /// <summary>
        /// The caching strategy can only be chosen here, through the base constructor.
        /// </summary>
        public CustomListView() : base(ListViewCachingStrategy.RecycleElement)
        {
            InitializeComponent();
        }
    }
}
