/*
 * Renders CustomViewCell list cells and keeps the native view's Clickable flag as the inverse of
 * the cell's AllowHighlight. The flag is set each time the native view is built or reused and
 * again whenever AllowHighlight changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ValsaNix.Droid.CustomRenderers;
using ValsaNix.Views.Account;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer (typeof (CustomViewCell), typeof (CustomViewCellRenderer))]
namespace ValsaNix.Droid.CustomRenderers
{
    public class CustomViewCellRenderer : ViewCellRenderer
    {
        /// <summary>
        /// Holds the view from the latest GetCellCore call; SetStyle writes to it, so GetCellCore
        /// must run before any property change restyles the cell.
        /// </summary>
        private global::Android.Views.View nativeCell;

        protected override global::Android.Views.View GetCellCore(
            Cell item,
            global::Android.Views.View convertView,
            ViewGroup parent,
            Context context)
        {
            this.nativeCell = base.GetCellCore(item, convertView, parent, context);
            this.SetStyle();
            return this.nativeCell;
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnCellPropertyChanged(sender, e);

            if (e.PropertyName == CustomViewCell.AllowHighlightProperty.PropertyName)
            {
                this.SetStyle();
            }
        }

        private void SetStyle()
        {
            // Cells of any other type keep their default behaviour.
            if (!(this.Cell is CustomViewCell customCell))
            {
                return;
            }

            // A clickable native view takes the tap itself, so AllowHighlight false stops the list
            // from showing its selection highlight.
            this.nativeCell.Clickable = !customCell.AllowHighlight;
        }
    }
}
