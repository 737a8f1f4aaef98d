/*
 * A `CollectionView` subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    public class CustomCollectionView : CollectionView
    {
        public CustomCollectionView()
        {
        }
    }
}
