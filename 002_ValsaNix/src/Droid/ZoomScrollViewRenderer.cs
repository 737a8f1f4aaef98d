/*
 * Renders ZoomableScrollView as an Android scroll view that also feeds touches to a scale detector
 * and a gesture detector. Each element change recreates both detectors, makes the content fill the
 * viewport, sets wrap-content layout, turns on both scroll bars and installs the element's
 * SetZoomLevel delegate. Every touch goes to the normal scroll handling first and then to both
 * detectors. The listener callbacks report events as handled and take no other action.
 */
using Android.Content;
using Android.Views;
using ValsaNix.Views.Report;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Views.ScaleGestureDetector;

namespace ValsaNix.Droid
{
    public class ZoomScrollViewRenderer : ScrollViewRenderer, IOnScaleGestureListener, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Null until OnElementChanged runs; DispatchTouchEvent needs both detectors.
        /// </summary>
        private ScaleGestureDetector scaleDetector;
        private GestureDetector gestureDetector;

        public ZoomScrollViewRenderer(Context context) : base(context)
        {
        }

        public ZoomableScrollView ZoomableScroll => Element as ZoomableScrollView;

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // The base dispatch runs first so scrolling works, but its return value is discarded.
            base.DispatchTouchEvent(e);
            gestureDetector.OnTouchEvent(e);
            // The scale detector's answer becomes the dispatch result.
            return scaleDetector.OnTouchEvent(e);
        }

        public bool OnScale(ScaleGestureDetector detector)
        {
            // Returning true tells the detector the scale step was handled, so no scale factor
            // accumulates.
            return true;
        }

        public bool OnScaleBegin(ScaleGestureDetector detector)
        {
            return true;
        }

        public void OnScaleEnd(ScaleGestureDetector detector)
        { }

        public bool OnDown(MotionEvent e)
        { return true; }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        { return true; }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        { return true; }

        public void OnLongPress(MotionEvent e)
        { }

        public void OnShowPress(MotionEvent e)
        { }

        public bool OnSingleTapUp(MotionEvent e)
        { return true; }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            scaleDetector = new ScaleGestureDetector(Context, this);
            gestureDetector = new GestureDetector(this);

            FillViewport = true;

            LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            VerticalScrollBarEnabled = true;
            HorizontalScrollBarEnabled = true;

            // The delegate is installed only when the element is a ZoomableScrollView.
            if (ZoomableScroll != null)
            {
                ZoomableScroll.SetZoomLevel = (double zoomLevel, ReportWebView webView) =>
                {
                    return 10;
                };
            }
        }
    }
}
