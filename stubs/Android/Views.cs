// Stand-in for Android (Mono.Android): Android.Views, Android.Graphics, Android.Util and Android.Database.
// Views keep their size, children and tags, measure and lay out, and dispatch touches as Android does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b, int a)
        {
            this.argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public static Color Transparent => new Color(0);

        public static implicit operator int(Color c)
        {
            return c.argb;
        }

        public int ToArgb()
        {
            return this.argb;
        }

        public override string ToString()
        {
            return "#" + this.argb.ToString("X8");
        }
    }

    public class Bitmap : Java.Lang.Object
    {
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Enum
        {
            private Mode(string name)
                : base(name)
            {
            }

            public static Mode SrcAtop { get; } = new Mode("SRC_ATOP");
        }
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            this.Color = color;
            this.Mode = mode;
        }

        public Color Color { get; }

        public PorterDuff.Mode Mode { get; }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string familyName, TypefaceStyle style)
        {
            this.FamilyName = familyName;
            this.Style = style;
        }

        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

        public static Typeface Monospace { get; } = new Typeface("monospace", TypefaceStyle.Normal);

        public string FamilyName { get; }

        public TypefaceStyle Style { get; }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            return new Typeface(familyName, style);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public int StrokeWidth { get; private set; }

        public Color StrokeColor { get; private set; }

        public void SetStroke(int width, Color color)
        {
            this.StrokeWidth = width;
            this.StrokeColor = color;
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }

        public virtual void OnInvalidated()
        {
        }
    }

    public class DataSetObservable : Java.Lang.Object
    {
        private readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        /// <summary>
        /// Throws InvalidOperationException where Xamarin surfaces Java.Lang.IllegalStateException,
        /// and a null observer is accepted, which Android rejects with an illegal-argument error.
        /// </summary>
        public void RegisterObserver(DataSetObserver observer)
        {
            if (this.observers.Contains(observer))
            {
                throw new InvalidOperationException("Observer " + observer + " is already registered.");
            }

            this.observers.Add(observer);
        }

        public void UnregisterObserver(DataSetObserver observer)
        {
            if (!this.observers.Remove(observer))
            {
                throw new InvalidOperationException("Observer " + observer + " was not registered.");
            }
        }

        public void NotifyChanged()
        {
            foreach (var observer in this.observers.AsEnumerable().Reverse().ToList())
            {
                observer.OnChanged();
            }
        }
    }
}

namespace Android.Views
{
    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = unchecked((int)0x80000000),
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public enum ScrollAxis
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }

    public enum TextAlignment
    {
        Inherit = 0,
        ViewStart = 5,
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>
    /// The screen of the stand-in device: a 1080 x 1920 pixel phone at density 2.5 in portrait; all settable.
    /// </summary>
    public class Display : Java.Lang.Object
    {
        internal static Display Main { get; } = new Display();

        public SurfaceOrientation Rotation { get; set; }

        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 1920;

        public float Density { get; set; } = 2.5f;
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay => Display.Main;
    }

    public class Window : Java.Lang.Object
    {
        public Color StatusBarColor { get; private set; }

        public virtual void SetStatusBarColor(Color color)
        {
            this.StatusBarColor = color;
        }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private float x;
        private float y;

        private MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y, float rawX, float rawY)
        {
            this.DownTime = downTime;
            this.EventTime = eventTime;
            this.Action = action;
            this.x = x;
            this.y = y;
            this.RawX = rawX;
            this.RawY = rawY;
        }

        public MotionEventActions Action { get; }

        public long DownTime { get; }

        public long EventTime { get; }

        public float RawX { get; }

        public float RawY { get; }

        /// <summary>
        /// An event at screen position (x, y); views below the root see it relative to themselves.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            return new MotionEvent(downTime, eventTime, action, x, y, x, y);
        }

        public float GetX()
        {
            return this.x;
        }

        public float GetY()
        {
            return this.y;
        }

        internal MotionEvent Relative(float deltaX, float deltaY, MotionEventActions action)
        {
            return new MotionEvent(this.DownTime, this.EventTime, action, this.x + deltaX, this.y + deltaY, this.RawX, this.RawY);
        }
    }

    /// <summary>
    /// Velocity from the movements of the last 100 ms.
    /// </summary>
    public sealed class VelocityTracker : Java.Lang.Object
    {
        private readonly List<(long Time, float X, float Y)> samples = new List<(long, float, float)>();

        private VelocityTracker()
        {
        }

        public float XVelocity { get; private set; }

        public float YVelocity { get; private set; }

        public static VelocityTracker Obtain()
        {
            return new VelocityTracker();
        }

        public void AddMovement(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                this.samples.Clear();
            }

            this.samples.Add((e.EventTime, e.RawX, e.RawY));
        }

        /// <summary>
        /// Takes the straight difference between the oldest sample in the last 100 ms and the
        /// newest, where Android fits all the samples; it also reads raw screen positions, where
        /// Android reads the event's own X and Y. Example: samples (0 ms, x 0) and (50 ms, x 100)
        /// with units 1000 give 100 * 1000 / 50 = 2000 px/s.
        /// </summary>
        public void ComputeCurrentVelocity(int units, float maxVelocity)
        {
            var last = this.samples.LastOrDefault();
            var first = this.samples.FirstOrDefault(sample => last.Time - sample.Time <= 100);
            var time = last.Time - first.Time;
            this.XVelocity = time <= 0 ? 0 : Clamp((last.X - first.X) * units / time, maxVelocity);
            this.YVelocity = time <= 0 ? 0 : Clamp((last.Y - first.Y) * units / time, maxVelocity);
        }

        public void Recycle()
        {
            this.samples.Clear();
        }

        private static float Clamp(float value, float max)
        {
            return Math.Max(-max, Math.Min(max, value));
        }
    }

    public sealed class ViewConfiguration : Java.Lang.Object
    {
        private readonly float density;

        private ViewConfiguration(float density)
        {
            this.density = density;
        }

        public int ScaledTouchSlop => (int)(8 * this.density);

        public int ScaledMinimumFlingVelocity => (int)(50 * this.density);

        public int ScaledMaximumFlingVelocity => (int)(8000 * this.density);

        public static ViewConfiguration Get(Context context)
        {
            return new ViewConfiguration(Display.Main.Density);
        }
    }

    public class GestureDetector : Java.Lang.Object
    {
        private readonly IOnGestureListener listener;
        private MotionEvent down;
        private MotionEvent last;
        private bool scrolled;

        [Obsolete("Deprecated like the SDK's: use the constructor with a Context.")]
        public GestureDetector(IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public interface IOnGestureListener : Android.Runtime.IJavaObject
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }

        /// <summary>
        /// Unlike Android's detector, this one never calls OnShowPress, OnLongPress or OnFling. It
        /// starts scrolling on the first move with no touch slop, reads raw screen positions and
        /// reports a tap on any up that follows no move.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    this.down = this.last = e;
                    this.scrolled = false;
                    return this.listener.OnDown(e);
                case MotionEventActions.Move when this.down != null:
                    var handled = this.listener.OnScroll(this.down, e, this.last.RawX - e.RawX, this.last.RawY - e.RawY);
                    this.scrolled = true;
                    this.last = e;
                    return handled;
                case MotionEventActions.Up when this.down != null:
                    return !this.scrolled && this.listener.OnSingleTapUp(e);
                default:
                    return false;
            }
        }
    }

    public class ScaleGestureDetector : Java.Lang.Object
    {
        private readonly IOnScaleGestureListener listener;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
        {
            this.listener = listener;
        }

        public interface IOnScaleGestureListener : Android.Runtime.IJavaObject
        {
            bool OnScale(ScaleGestureDetector detector);

            bool OnScaleBegin(ScaleGestureDetector detector);

            void OnScaleEnd(ScaleGestureDetector detector);
        }

        /// <summary>
        /// Events here carry one pointer, so no scale gesture starts; the event is accepted as Android does.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            return this.listener != null;
        }
    }

    public class View : Java.Lang.Object
    {
        private readonly Dictionary<int, Java.Lang.Object> tags = new Dictionary<int, Java.Lang.Object>();

        public View(Context context)
        {
            this.Context = context;
        }

        public event EventHandler<TouchEventArgs> Touch;

        public interface IOnTouchListener : Android.Runtime.IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public Context Context { get; }

        public IViewParent Parent { get; internal set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => this.Right - this.Left;

        public int Height => this.Bottom - this.Top;

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public int ScrollX { get; private set; }

        public int ScrollY { get; private set; }

        public bool IsLayoutRequested { get; private set; } = true;

        /// <summary>
        /// How often the view was asked to redraw.
        /// </summary>
        public int InvalidateCount { get; private set; }

        public Drawable Background { get; set; }

        public bool Clickable { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public bool VerticalScrollBarEnabled { get; set; }

        public bool HorizontalScrollBarEnabled { get; set; }

        public bool WillNotDraw { get; private set; }

        /// <summary>
        /// Always runs OnMeasure, where Android skips it when the specs are unchanged and no layout
        /// was forced.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            this.IsLayoutRequested = true;
            this.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        /// <summary>
        /// Places the view in its parent; OnLayout runs when the bounds changed or a layout was requested.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != this.Left || t != this.Top || r != this.Right || b != this.Bottom;
            this.Left = l;
            this.Top = t;
            this.Right = r;
            this.Bottom = b;
            if (changed || this.IsLayoutRequested)
            {
                this.IsLayoutRequested = false;
                this.OnLayout(changed, l, t, r, b);
            }
        }

        public virtual void RequestLayout()
        {
            this.IsLayoutRequested = true;
            (this.Parent as View)?.RequestLayout();
        }

        /// <summary>
        /// Only counts the call: nothing is drawn, where Android schedules a redraw.
        /// </summary>
        public virtual void Invalidate()
        {
            this.InvalidateCount++;
        }

        public Java.Lang.Object GetTag(int key)
        {
            return this.tags.TryGetValue(key, out var tag) ? tag : null;
        }

        /// <summary>
        /// Any key is accepted, where Android throws for a key that is not an application resource
        /// id.
        /// </summary>
        public void SetTag(int key, Java.Lang.Object tag)
        {
            this.tags[key] = tag;
        }

        /// <summary>
        /// Invalidates even when the position does not change, where Android then does nothing, and
        /// no scroll-changed callback is made.
        /// </summary>
        public virtual void ScrollTo(int x, int y)
        {
            this.ScrollX = x;
            this.ScrollY = y;
            this.Invalidate();
        }

        public virtual void ScrollBy(int x, int y)
        {
            this.ScrollTo(this.ScrollX + x, this.ScrollY + y);
        }

        public void SetWillNotDraw(bool willNotDraw)
        {
            this.WillNotDraw = willNotDraw;
        }

        public virtual void SetBackgroundColor(Color color)
        {
            this.Background = new ColorDrawable(color);
        }

        public bool Post(Java.Lang.IRunnable action)
        {
            Looper.MainLooper.Post(action.Run);
            return true;
        }

        public bool Post(Action action)
        {
            Looper.MainLooper.Post(action);
            return true;
        }

        /// <summary>
        /// A Touch handler gets the event first and keeps it unless it clears Handled.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var touch = this.Touch;
            if (touch != null)
            {
                var args = new TouchEventArgs(true, e);
                touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }

            return this.OnTouchEvent(e);
        }

        /// <summary>
        /// A clickable view takes the touch but, unlike Android, performs no click on the up.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return this.Clickable;
        }

        /// <summary>
        /// Under AtMost this measures 0, where Android's default measure takes the spec size;
        /// Exactly gives the spec size in both. Example: an AtMost spec of 500 gives 0 here and 500
        /// on Android.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            this.SetMeasuredDimension(ResolveSize(0, widthMeasureSpec), ResolveSize(0, heightMeasureSpec));
        }

        /// <summary>
        /// A plain view has no children to place.
        /// </summary>
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            this.MeasuredWidth = measuredWidth;
            this.MeasuredHeight = measuredHeight;
        }

        /// <summary>
        /// The size a view wanting <paramref name="size"/> gets under a measure spec.
        /// </summary>
        public static int ResolveSize(int size, int measureSpec)
        {
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.Exactly:
                    return MeasureSpec.GetSize(measureSpec);
                case MeasureSpecMode.AtMost:
                    return Math.Min(size, MeasureSpec.GetSize(measureSpec));
                default:
                    return size;
            }
        }

        /// <summary>
        /// Shows the scroll bars for a moment when they are enabled; true when they are shown.
        /// </summary>
        protected virtual bool AwakenScrollBars()
        {
            if (!this.HorizontalScrollBarEnabled && !this.VerticalScrollBarEnabled)
            {
                return false;
            }

            this.HorizontalScrollBar = (this.ComputeHorizontalScrollOffset(), this.ComputeHorizontalScrollExtent(), this.ComputeHorizontalScrollRange());
            this.VerticalScrollBar = (this.ComputeVerticalScrollOffset(), this.ComputeVerticalScrollExtent(), this.ComputeVerticalScrollRange());
            this.Invalidate();
            return true;
        }

        /// <summary>
        /// Offset, extent and range of the horizontal scroll bar when it was last shown.
        /// </summary>
        public (int Offset, int Extent, int Range) HorizontalScrollBar { get; private set; }

        public (int Offset, int Extent, int Range) VerticalScrollBar { get; private set; }

        protected virtual int ComputeHorizontalScrollExtent()
        {
            return this.Width;
        }

        protected virtual int ComputeHorizontalScrollOffset()
        {
            return this.ScrollX;
        }

        protected virtual int ComputeHorizontalScrollRange()
        {
            return this.Width;
        }

        protected virtual int ComputeVerticalScrollExtent()
        {
            return this.Height;
        }

        protected virtual int ComputeVerticalScrollOffset()
        {
            return this.ScrollY;
        }

        protected virtual int ComputeVerticalScrollRange()
        {
            return this.Height;
        }

        public static class MeasureSpec
        {
            private const int ModeMask = unchecked((int)0xC0000000);

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                return (size & ~ModeMask) | ((int)mode & ModeMask);
            }

            public static MeasureSpecMode GetMode(int measureSpec)
            {
                return (MeasureSpecMode)(measureSpec & ModeMask);
            }

            public static int GetSize(int measureSpec)
            {
                return measureSpec & ~ModeMask;
            }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                this.Handled = handled;
                this.Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    /// <summary>
    /// A view with ordered children. A touch goes first to OnInterceptTouchEvent, then to the
    /// topmost child under it, else to the group itself; the child that takes the down gets the rest.
    /// </summary>
    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();
        private View touchTarget;
        private bool disallowIntercept;

        protected ViewGroup(Context context)
            : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs)
            : base(context)
        {
        }

        public int ChildCount => this.children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < this.children.Count ? this.children[index] : null;
        }

        public virtual void AddView(View child)
        {
            this.AddView(child, -1);
        }

        /// <summary>
        /// No default layout parameters are set on the child, where Android generates them for a
        /// child that has none.
        /// </summary>
        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }

            this.children.Insert(index < 0 ? this.children.Count : index, child);
            child.Parent = this;
            this.RequestLayout();
        }

        public virtual void RemoveView(View view)
        {
            if (this.children.Remove(view))
            {
                view.Parent = null;
                if (this.touchTarget == view)
                {
                    this.touchTarget = null;
                }

                this.RequestLayout();
            }
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in this.children.ToList())
            {
                this.RemoveView(child);
            }
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            this.disallowIntercept = disallowIntercept;
            this.Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                this.touchTarget = null;
                this.disallowIntercept = false;
            }

            var done = e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel;
            var intercepted = (e.Action == MotionEventActions.Down || this.touchTarget != null)
                && !this.disallowIntercept && this.OnInterceptTouchEvent(e);
            if (intercepted && this.touchTarget != null)
            {
                this.ToChild(this.touchTarget, e, MotionEventActions.Cancel);
                this.touchTarget = null;
                return true;
            }

            if (!intercepted && e.Action == MotionEventActions.Down)
            {
                this.touchTarget = this.children.AsEnumerable().Reverse().FirstOrDefault(child =>
                    e.GetX() + this.ScrollX >= child.Left && e.GetX() + this.ScrollX < child.Right
                    && e.GetY() + this.ScrollY >= child.Top && e.GetY() + this.ScrollY < child.Bottom
                    && this.ToChild(child, e, e.Action));
                if (this.touchTarget != null)
                {
                    return true;
                }
            }
            else if (!intercepted && this.touchTarget != null)
            {
                var target = this.touchTarget;
                if (done)
                {
                    this.touchTarget = null;
                }

                return this.ToChild(target, e, e.Action);
            }

            return base.DispatchTouchEvent(e);
        }

        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);

        private bool ToChild(View child, MotionEvent e, MotionEventActions action)
        {
            return child.DispatchTouchEvent(e.Relative(this.ScrollX - child.Left, this.ScrollY - child.Top, action));
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                this.Width = width;
                this.Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }
}
