/*
 * Renders TableViewWithColoredSections on Android by swapping in a model renderer that restyles
 * section title rows. The base renderer builds each row. Rows whose Forms cell is exactly a
 * TextCell are then restyled: the title text and separator take the table's SectionColor, the
 * title is shrunk and upper-cased, and the row gets a fixed background. Other rows are returned
 * unchanged.
 */
using Android.Content;
using Android.Widget;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ValsaNix.Views.Account.TableViewWithColoredSections), typeof(ValsaNix.Droid.TableViewWithColoredSectionsRenderer))]
namespace ValsaNix.Droid
{
    public class TableViewWithColoredSectionsRenderer : Xamarin.Forms.Platform.Android.TableViewRenderer
    {
        public TableViewWithColoredSectionsRenderer(Context context) : base(context)
        {
        }

        protected override Xamarin.Forms.Platform.Android.TableViewModelRenderer GetModelRenderer(Android.Widget.ListView listView, Xamarin.Forms.TableView view)
        {
            return new TableSectionViewModelRenderer(this.Context, listView, view);
        }

        private class TableSectionViewModelRenderer : Xamarin.Forms.Platform.Android.TableViewModelRenderer
        {
            private readonly Views.Account.TableViewWithColoredSections customTableView;

            public TableSectionViewModelRenderer(Context context, Android.Widget.ListView listView, TableView view) : base(context, listView, view)
            {
                customTableView = view as Views.Account.TableViewWithColoredSections;
            }

            public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
            {
                Android.Views.View cell = base.GetView(position, convertView, parent);
                Cell formsCell = GetCellForPosition(position);

                // Check if the position is a title cell
                if (formsCell.GetType() == typeof(TextCell))
                {
                    // Depends on the base renderer's view tree: outer LinearLayout, child 0 the
                    // row, its child 1 a LinearLayout whose child 0 is the title TextView; outer
                    // child 1 is the separator.
                    var titleTextView = (((cell as LinearLayout).GetChildAt(0) as LinearLayout).GetChildAt(1) as LinearLayout).GetChildAt(0) as TextView;
                    var sectionSeparator = (cell as LinearLayout).GetChildAt(1);
                    var titleRow = (cell as LinearLayout).GetChildAt(0);

                    // Applied on every GetView call, since recycled row views may come back with
                    // earlier styling.
                    titleTextView.SetTextColor(customTableView.SectionColor.ToAndroid());
                    // The TextSize setter takes scaled pixels, so this is 13sp.
                    titleTextView.TextSize = 13;
                    titleTextView.Text = titleTextView.Text.ToUpper();
                    sectionSeparator.SetBackgroundColor(customTableView.SectionColor.ToAndroid());
                    // A fixed hex color that does not depend on SectionColor.
                    titleRow.SetBackgroundColor(Color.FromHex("#efeff4").ToAndroid());
                }

                return cell;
            }
        }
    }
}
