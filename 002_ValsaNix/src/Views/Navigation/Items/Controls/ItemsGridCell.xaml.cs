/*
 * Shows one grid cell with an image, a title, a subtitle and a favorite star, and exposes these as
 * bindable properties. Every property change goes through the OnPropertyChanged override, which
 * copies the new value into the matching child control named in the markup. A long-press action is
 * wired one of two ways, chosen once in the constructor by platform. On iOS the command and its
 * parameter are handed to an attached LongPressedEffect. Elsewhere a "More" image button is placed
 * beside the image and runs the same command when tapped.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using ValsaNix.Helpers;
using Splat;
using Xamarin.Forms;

namespace ValsaNix.Views.Navigation.Items.Controls
{
    [SuppressMessage("ReSharper", "ArrangeThisQualifier")]
    public partial class ItemsGridCell : Grid, IEnableLogger
    {
        /// <summary>
        /// On iOS this command is forwarded to LongPressedEffect. On other platforms it is read
        /// only when the More button is tapped.
        /// </summary>
        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(
                nameof(LongPressCommand),
                typeof(ICommand),
                typeof(ItemsGridCell),
                null,
                BindingMode.OneWay
            );

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.Create(
                nameof(LongPressCommandParameter),
                typeof(object),
                typeof(ItemsGridCell),
                null,
                BindingMode.OneWay
            );

        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(
                nameof(Image),
                typeof(ImageSource),
                typeof(ItemsGridCell),
                null,
                BindingMode.OneWay
            );

        /// <summary>
        /// Title and SubTitle default to an empty string rather than null, so an unbound cell
        /// starts with empty labels.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                nameof(Title),
                typeof(string),
                typeof(ItemsGridCell),
                string.Empty,
                BindingMode.OneWay
            );

        public static readonly BindableProperty SubTitleProperty =
            BindableProperty.Create(
                nameof(SubTitle),
                typeof(string),
                typeof(ItemsGridCell),
                string.Empty,
                BindingMode.OneWay
            );

        /// <summary>
        /// Controls only whether the star child is visible, through OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty IsFavoriteProperty =
            BindableProperty.Create(
                nameof(IsFavorite),
                typeof(bool),
                typeof(ItemsGridCell),
                false,
                BindingMode.OneWay
            );

        public ItemsGridCell()
        {
            // The key is added before InitializeComponent so it already exists when the markup is
            // loaded.
            Resources.Add(
                "SelectedBackgroundColor",
                Color.FromHex("F6F6F6")
            );

            InitializeComponent();

            // The platform branch runs once, so a cell has either the effect or the More button,
            // never both.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Effects.Add(new LongPressedEffect());
            }
            else
            {
                CreateMoreButton();
            }
        }
        
        public ICommand LongPressCommand
        {
            get => (ICommand) GetValue(LongPressCommandProperty);
            
            set
            {
                // An unchanged command is ignored, so no second change notification or effect
                // update happens for the same value.
                if (Equals(LongPressCommand, value)) return;
                
                SetValue(LongPressCommandProperty, value);
                
                OnPropertyChanged(nameof(LongPressCommand));
            }
        }

        public object LongPressCommandParameter
        {
            get => GetValue(LongPressCommandParameterProperty);

            set
            {
                if (Equals(LongPressCommandParameter, value)) return;

                SetValue(LongPressCommandParameterProperty, value);

                OnPropertyChanged(nameof(LongPressCommandParameter));
            }
        }

        public ImageSource Image
        {
            get => (ImageSource) GetValue(ImageProperty);
            
            // This setter has no equality check, so assigning the same image again still re-runs
            // the update in OnPropertyChanged.
            set
            {
                SetValue(ImageProperty, value);
                
                OnPropertyChanged(nameof(Image));
            }
        }

        public string Title
        {
            get => (string) GetValue(TitleProperty);
            
            set
            {
                SetValue(TitleProperty, value);
                
                OnPropertyChanged(nameof(Title));
            }
        }

        public string SubTitle
        {
            get => (string) GetValue(SubTitleProperty);
            
            set
            {
                SetValue(SubTitleProperty, value);
                
                OnPropertyChanged(nameof(SubTitle));
            }
        }

        public bool IsFavorite
        {
            get
            {
                return (bool) GetValue(IsFavoriteProperty);
            }
            set
            {
                if (IsFavorite == value) return;
                
                SetValue(IsFavoriteProperty, value);
                
                OnPropertyChanged(nameof(IsFavorite));
            }
        }

        public void More_Clicked(object sender, EventArgs e)
        {
            // LongPressCommand must be set before the button is tapped, since a null command
            // throws here. LongPressCommandParameter is passed, as on the iOS path.
            LongPressCommand.Execute(LongPressCommandParameter);
        }

        /// <summary>
        /// Bindings set values through SetValue rather than the CLR setters, and BindableObject
        /// then calls this method itself. Handling the updates here therefore covers both bound
        /// values and direct assignment.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            try
            {
                base.OnPropertyChanged(propertyName);

                // Each branch compares against the bindable property's registered name. A null or
                // unrelated name matches no branch and only reaches the base call.
                if (propertyName == TitleProperty.PropertyName)
                {
                    title.Text = Title;
                }
                else if (propertyName == SubTitleProperty.PropertyName)
                {
                    subTitle.Text = SubTitle;
                }
                else if (propertyName == ImageProperty.PropertyName)
                {
                    image.Source = Image;
                }
                else if (propertyName == IsFavoriteProperty.PropertyName)
                {
                    star.IsVisible = IsFavorite;
                }
                else if (propertyName == LongPressCommandProperty.PropertyName)
                {
                    // Off iOS nothing needs updating, because More_Clicked reads the current
                    // command at tap time.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        LongPressedEffect.SetCommand(this, LongPressCommand);
                    }
                }
                else if (propertyName == LongPressCommandParameterProperty.PropertyName)
                {
                    // As with the command, only the iOS effect keeps its own copy of the
                    // parameter.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        LongPressedEffect.SetCommandParameter(this, LongPressCommandParameter);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex.Message);
            }
        }
        
        private void CreateMoreButton()
        {
            // The string "More" becomes an ImageSource by implicit conversion, so it names an
            // image resource, not text.
            var more = new ImageButton
            {
                Source = "More",
                WidthRequest = 20,
                HeightRequest = 20,
                BackgroundColor = Color.Transparent
            };

            // The handler is attached once, when the button is created.
            more.Clicked += More_Clicked;

            // This is the constraint overload of Children.Add. The button's position is recomputed
            // from the image's current bounds. For example, an image at X=5, Y=0 with Width=60
            // puts the button at x = 5 + 60 + 15 = 80 and y = 0 + 10 = 10.
            mainLayout.Children.Add(
                more,
                xConstraint: Constraint.RelativeToView(
                    image,
                    (parent, sibling) => sibling.X + sibling.Width + 15
                ),
                yConstraint: Constraint.RelativeToView(
                    image,
                    (parent, sibling) => sibling.Y + 10
                )
            );
        }
    }
}
