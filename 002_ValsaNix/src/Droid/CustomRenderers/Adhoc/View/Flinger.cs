/*
 * Animates a fling on a view by stepping an Android Scroller from the view's message queue. Start
 * begins the fling and posts this runnable. Each Run advances the scroller and scrolls the view by
 * the change since the previous step. It then posts itself again until the scroller reports it is
 * done.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.View
{
    public class Flinger : Java.Lang.Object, Java.Lang.IRunnable
    {
        private readonly Scroller scroller;

        private int lastX = 0;

        private int lastY = 0;

        private readonly global::Android.Views.View view;

        public Flinger(Context context, global::Android.Views.View view)
        {
            this.view = view;
            scroller = new Scroller(context);
        }

        public bool IsFinished => scroller.IsFinished;

        public void Run()
        {
            if (scroller.IsFinished)
            {
                return;
            }

            var more = scroller.ComputeScrollOffset();
            var x = scroller.CurrX;
            var y = scroller.CurrY;

            // The step is the last position minus the current one. For example, lastX 100 and
            // CurrX 80 gives ScrollBy(20, ...).
            var diffX = lastX - x;
            var diffY = lastY - y;
            if (diffX != 0 || diffY != 0)
            {
                view.ScrollBy(diffX, diffY);
                lastX = x;
                lastY = y;
            }

            // The runnable reposts itself only while ComputeScrollOffset says the animation
            // continues.
            if (more)
            {
                view.Post(this);
            }
        }

        public void Start(int initX, int initY, int initialVelocityX, int initialVelocityY, int maxX, int maxY)
        {
            // The minimum bounds are zero, so the fling position stays between 0 and maxX, and
            // between 0 and maxY.
            scroller.Fling(initX, initY, initialVelocityX, initialVelocityY, 0, maxX, 0, maxY);
            lastX = initX;
            lastY = initY;
            view.Post(this);
        }

        /// <summary>
        /// Stops the scroller, so the next posted Run returns at once and stops reposting.
        /// </summary>
        public void ForceFinished()
        {
            if (!scroller.IsFinished)
            {
                scroller.ForceFinished(true);
            }
        }
    }
}
