/*
 * Binds a list cell's image, title, subtitle, favorite star and context menu to five bindable
 * properties. Whenever one of them changes, either through its CLR setter or through a binding
 * that calls SetValue directly, the OnPropertyChanged override copies the new value into the
 * matching named XAML element. The context menu is rebuilt from scratch each time the menu list is
 * replaced.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewCell
    {
        #region Fields, Bindables

        //-------------------------------------------------------------
        // public static readonly
        //-------------------------------------------------------------
        #region public static readonly

        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
            propertyName: nameof(Image),
            returnType: typeof(ImageSource),
            declaringType: typeof(ListViewCell),
            defaultValue: default(ImageSource),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Defaults to an empty string rather than null, so the title label starts blank until a
        /// value arrives.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: nameof(Title),
            returnType: typeof(string),
            declaringType: typeof(ListViewCell),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty SubTitleProperty = BindableProperty.Create(
            propertyName: nameof(SubTitle),
            returnType: typeof(string),
            declaringType: typeof(ListViewCell),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// False by default, so the star stays hidden unless a bound item marks itself as a
        /// favorite.
        /// </summary>
        public static readonly BindableProperty IsFavoriteProperty = BindableProperty.Create(
            propertyName: nameof(IsFavorite),
            returnType: typeof(bool),
            declaringType: typeof(ListViewCell),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Null by default; the rebuild in OnPropertyChanged treats null as an empty menu.
        /// </summary>
        public static readonly BindableProperty MenuItemsProperty = BindableProperty.Create(
            propertyName: nameof(MenuItems),
            returnType: typeof(IList<MenuItem>),
            declaringType: typeof(ListViewCell),
            defaultValue: default(IList<MenuItem>),
            defaultBindingMode: BindingMode.OneWay);

        #endregion 

        //-------------------------------------------------------------
        // public properties
        //-------------------------------------------------------------
        #region public properties

        //-------------------------------------------------------------
        #region Image

        public ImageSource Image
        {
            // A binding updates this through SetValue and never runs this setter, so the visuals
            // are refreshed in OnPropertyChanged rather than here.
            get => (ImageSource)GetValue(ImageProperty);
            set
            {
                SetValue(ImageProperty, value);
                // With no argument, the caller's member name "Image" is passed, which matches
                // ImageProperty.PropertyName and reaches the image branch of the override.
                OnPropertyChanged();
            }
        }
        #endregion

        //-------------------------------------------------------------

        #region Title

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                SetValue(TitleProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion

        //-------------------------------------------------------------

        #region SubTitle

        public string SubTitle
        {
            get => (string)GetValue(SubTitleProperty);
            set
            {
                SetValue(SubTitleProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion

        //-------------------------------------------------------------

        #region IsFavorite

        public bool IsFavorite
        {
            get => (bool)GetValue(IsFavoriteProperty);
            set
            {
                // Unchanged values return early, so reassigning true to a cell that is already a
                // favorite sends no second notification.
                if (IsFavorite == value) return;

                SetValue(IsFavoriteProperty, value);
                OnPropertyChanged();
            }
        }

        #endregion

        //-------------------------------------------------------------
        #region MenuItems

        public IList<MenuItem> MenuItems
        {
            get => (IList<MenuItem>)GetValue(MenuItemsProperty);
            set
            {
                // Equals compares list references here, so passing the same list instance after
                // adding items to it returns early and the menu is not rebuilt; only a different
                // list triggers a rebuild.
                if (Equals(MenuItems, value)) return;

                SetValue(MenuItemsProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion

        #endregion
        #endregion

        //-------------------------------------------------------------
        // constructor
        //-------------------------------------------------------------
        #region constructor

        public ListViewCell()
        {
            // Creates the named elements title, subTitle, image and star, which must exist before
            // any property change is handled.
            InitializeComponent();
        }

        #endregion

        //-------------------------------------------------------------
        // private and protected
        //-------------------------------------------------------------
        #region private and protected methods

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // The base call comes first so listeners still see the notification even when no
            // branch below matches.
            base.OnPropertyChanged(propertyName);

            // The name is matched against each property's registered name, which is why the
            // setters' caller-name calls and SetValue notifications both land in the same branch.
            if (propertyName == TitleProperty.PropertyName)
                title.Text = Title;
            else if (propertyName == SubTitleProperty.PropertyName)
                subTitle.Text = SubTitle;
            else if (propertyName == ImageProperty.PropertyName)
                image.Source = Image;
            else if (propertyName == IsFavoriteProperty.PropertyName)
                star.IsVisible = IsFavorite;
            else if (propertyName == MenuItemsProperty.PropertyName)
            {
                // Clearing first makes the rebuild a full replacement: old items never stay mixed
                // in with the new ones.
                ContextActions?.Clear();
                // A null list falls back to an empty one, so setting MenuItems to null simply
                // leaves the context menu empty.
                foreach (var menuItem in MenuItems ?? new List<MenuItem>())
                {
                    ContextActions?.Add(menuItem);
                }
            }
        }

        #endregion
    }
}
