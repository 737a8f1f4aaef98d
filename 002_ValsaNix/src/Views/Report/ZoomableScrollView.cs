/*
 * A ScrollView that only stores one delegate slot, SetZoomLevel, which takes a double and a
 * ReportWebView and returns an int. Assigning a different delegate raises PropertyChanged named
 * "SetZoomLevel" through CallerMemberName.
 */
using System;
using Xamarin.Forms;

namespace ValsaNix.Views.Report
{
    public class ZoomableScrollView : ScrollView
    {
        private Func<double, ReportWebView, int> setZoomLevel;
        public Func<double, ReportWebView, int> SetZoomLevel
        {
            get => setZoomLevel;
            set
            {
                if (!object.Equals(setZoomLevel, value))
                {
                    setZoomLevel = value;
                    OnPropertyChanged();
                }
            }
        }

        public ZoomableScrollView() { }
    }
}
