using ValsaNix.Models.Items;
using ValsaNix.ViewModels.Items;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValsaNix.Views.Navigation.Items
{
    /// <summary>
    /// Shell search box whose results come from the bound SearchModel; selecting a result hands it
    /// back to that model.
    /// </summary>
    public class ItemsSearchHandler : SearchHandler
    {
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(
            propertyName: nameof(Model),
            returnType: typeof(SearchModel),
            declaringType: typeof(ItemsSearchHandler));

        public SearchModel Model
        {
            get => (SearchModel)GetValue(ModelProperty);
            set
            {
                if (Equals(Model, value)) return;
                SetValue(ModelProperty, value);
                OnPropertyChanged(nameof(Model));
            }
        }

        public ItemsSearchHandler()
        {
            DisplayMemberName = nameof(IItemWrapper.Name);
            ShowsResults = true;
        }

        protected override void OnQueryChanged(string oldValue, string newValue)
        {
            base.OnQueryChanged(oldValue, newValue);
            // The query runs on the main thread and ItemsSource is set after the await. Responses
            // may finish out of order, so results are kept only if the text is still current.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var result = await Model.Query(newValue);
                if (Query != newValue) return;
                ItemsSource = result;
            });
        }

        protected override void OnItemSelected(object item)
        {
            base.OnItemSelected(item);
            // A selection that is not an IItemWrapper reaches Select as null.
            Model.Select(item as IItemWrapper);
        }
    }
}
