/*
 * Pairs a native Android view with a method that computes its frame from a scroll offset and the
 * grid layout manager.
 */
using Android.Util;
using Android.Views;
using Java.Lang;
using Xamarin.Forms;

using NativeMath = System.Math;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.Attributes
{
    using ViewModels.Adhoc;

    public interface ITableAttributes
    {
        Android.Views.View View { get; set; }

        Rectangle GetRectForOffset(Point offset, IGridLayoutManager layoutManager);
    }
}
