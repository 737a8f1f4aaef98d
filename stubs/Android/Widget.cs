// Stand-in for Android (Mono.Android): Android.Widget and AndroidX.Core.Widget.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>
    /// A text whose measured size follows its length: glyphs half as wide as the text size is high.
    /// </summary>
    public class TextView : View
    {
        private float textSize = 14 * Display.Main.Density;

        public TextView(Context context)
            : base(context)
        {
        }

        public enum BufferType
        {
            Normal = 0,
        }

        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// The size in pixels; the setter takes scaled pixels, as Android's does.
        /// </summary>
        public float TextSize
        {
            get => this.textSize;
            set => this.SetTextSize(ComplexUnitType.Sp, value);
        }

        public Typeface Typeface { get; set; } = Typeface.Default;

        public int CurrentTextColor { get; private set; } = unchecked((int)0xff000000);

        public void SetText(string text, BufferType type)
        {
            this.Text = text ?? string.Empty;
            this.RequestLayout();
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            // Every unit except Px is multiplied by the density here, so Sp ignores the user's
            // font scale and Pt, In and Mm are treated like Dip. Android converts those three by
            // the screen's dots per inch.
            this.textSize = unit == ComplexUnitType.Px ? size : size * Display.Main.Density;
            this.RequestLayout();
        }

        public void SetTextColor(Color color)
        {
            this.CurrentTextColor = color;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var lines = (this.Text ?? string.Empty).Split('\n');
            var width = (int)Math.Ceiling(lines.Max(line => line.Length) * this.textSize * 0.5);
            var height = (int)Math.Ceiling(lines.Length * this.textSize * 1.2);
            this.SetMeasuredDimension(ResolveSize(width, widthMeasureSpec), ResolveSize(height, heightMeasureSpec));
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context)
            : base(context)
        {
        }

        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(ColorFilter cf)
        {
            this.ColorFilter = cf;
            this.Invalidate();
        }

        public void ClearColorFilter()
        {
            this.SetColorFilter(null);
        }
    }

    /// <summary>
    /// Children side by side (or one under another), each at its measured size along the line.
    /// </summary>
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var unspecified = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            var children = Enumerable.Range(0, this.ChildCount).Select(this.GetChildAt).ToList();
            // Each child is measured with no constraint. Android derives each child's spec from
            // its layout params and this layout's own specs, and also applies weights, margins and
            // padding.
            children.ForEach(child => child.Measure(unspecified, unspecified));
            var vertical = this.Orientation == Orientation.Vertical;
            var width = children.Select(child => child.MeasuredWidth).DefaultIfEmpty(0);
            var height = children.Select(child => child.MeasuredHeight).DefaultIfEmpty(0);
            this.SetMeasuredDimension(
                ResolveSize(vertical ? width.Max() : width.Sum(), widthMeasureSpec),
                ResolveSize(vertical ? height.Sum() : height.Max(), heightMeasureSpec));
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var position = 0;
            for (var i = 0; i < this.ChildCount; i++)
            {
                var child = this.GetChildAt(i);
                if (this.Orientation == Orientation.Vertical)
                {
                    child.Layout(0, position, r - l, position + child.MeasuredHeight);
                    position += child.MeasuredHeight;
                }
                else
                {
                    child.Layout(position, 0, position + child.MeasuredWidth, b - t);
                    position += child.MeasuredWidth;
                }
            }
        }
    }

    /// <summary>
    /// Every child fills the frame.
    /// </summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (var i = 0; i < this.ChildCount; i++)
            {
                var child = this.GetChildAt(i);
                // Each child is forced to exactly the frame's size. Android measures children from
                // their layout params and places them by gravity.
                child.Measure(MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly));
                child.Layout(0, 0, r - l, b - t);
            }
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }
        }
    }

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        View GetView(int position, View convertView, ViewGroup parent);

        void RegisterDataSetObserver(DataSetObserver observer);

        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        private readonly DataSetObservable observable = new DataSetObservable();

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            this.observable.NotifyChanged();
        }

        public void RegisterDataSetObserver(DataSetObserver observer)
        {
            this.observable.RegisterObserver(observer);
        }

        public void UnregisterDataSetObserver(DataSetObserver observer)
        {
            this.observable.UnregisterObserver(observer);
        }
    }

    /// <summary>
    /// A list of objects shown as their text.
    /// </summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly Context context;
        private readonly List<Java.Lang.Object> items = new List<Java.Lang.Object>();

        public ArrayAdapter(Context context, int textViewResourceId)
        {
            this.context = context;
            this.Resource = textViewResourceId;
        }

        public int Resource { get; }

        public int DropDownViewResource { get; private set; }

        public override int Count => this.items.Count;

        public void Add(Java.Lang.Object @object)
        {
            this.items.Add(@object);
            this.NotifyDataSetChanged();
        }

        public void Clear()
        {
            this.items.Clear();
            this.NotifyDataSetChanged();
        }

        public void SetDropDownViewResource(int resource)
        {
            this.DropDownViewResource = resource;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return this.items[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The Resource and DropDownViewResource ids are never used here. Android inflates the
            // given layout resource for each row.
            var view = convertView as TextView ?? new TextView(this.context);
            view.SetText(this.items[position]?.ToString(), TextView.BufferType.Normal);
            return view;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        private IAdapter adapter;
        private int selectedItemPosition = -1;
        private Observer observer;

        protected AdapterView(Context context)
            : base(context)
        {
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// The selected position; the first item while nothing was chosen, -1 when there are no items.
        /// </summary>
        public int SelectedItemPosition => this.adapter == null || this.adapter.Count == 0 ? -1 : Math.Max(0, Math.Min(this.selectedItemPosition, this.adapter.Count - 1));

        public Java.Lang.Object GetItemAtPosition(int position)
        {
            return this.adapter == null || position < 0 ? null : this.adapter.GetItem(position);
        }

        public virtual void SetSelection(int position)
        {
            if (position == this.selectedItemPosition)
            {
                return;
            }

            // ItemSelected is raised at once, inside SetSelection. Android fires its selection
            // listener later, once layout has run.
            this.selectedItemPosition = position;
            this.RequestLayout();
            this.ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }

        internal IAdapter RawAdapter
        {
            get => this.adapter;
            set
            {
                if (this.adapter != null)
                {
                    this.adapter.UnregisterDataSetObserver(this.observer);
                }

                this.adapter = value;
                this.observer = new Observer(this);
                this.adapter?.RegisterDataSetObserver(this.observer);
                this.RequestLayout();
            }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position)
            {
                this.Position = position;
            }

            public int Position { get; }
        }

        private sealed class Observer : DataSetObserver
        {
            private readonly AdapterView view;

            public Observer(AdapterView view)
            {
                this.view = view;
            }

            public override void OnChanged()
            {
                this.view.RequestLayout();
            }
        }
    }

    /// <summary>
    /// Every row of its adapter, one under another.
    /// </summary>
    public class ListView : AdapterView
    {
        public ListView(Context context)
            : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get => (IListAdapter)this.RawAdapter;
            set => this.RawAdapter = value;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            this.RemoveAllViews();
            var top = 0;
            for (var i = 0; i < (this.Adapter?.Count ?? 0); i++)
            {
                // Every row of the adapter is built anew on each layout, with no recycled views.
                // Android's ListView creates only the rows that fit on screen and reuses their
                // views.
                var row = this.Adapter.GetView(i, null, this);
                this.AddView(row);
                row.Measure(MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                row.Layout(0, top, r - l, top + row.MeasuredHeight);
                top += row.MeasuredHeight;
            }
        }
    }

    /// <summary>
    /// Shows the selected item of its adapter.
    /// </summary>
    public class Spinner : AdapterView
    {
        public Spinner(Context context)
            : base(context)
        {
        }

        public ISpinnerAdapter Adapter
        {
            get => (ISpinnerAdapter)this.RawAdapter;
            set => this.RawAdapter = value;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            this.RemoveAllViews();
            if (this.SelectedItemPosition >= 0)
            {
                var view = this.Adapter.GetView(this.SelectedItemPosition, null, this);
                this.AddView(view);
                view.Layout(0, 0, r - l, b - t);
            }
        }
    }

    /// <summary>
    /// A fling that slows down evenly from its start velocity and stops inside the given bounds.
    /// </summary>
    public class Scroller : Java.Lang.Object
    {
        private const float Deceleration = 2000f;
        private int startX;
        private int startY;
        private int finalX;
        private int finalY;
        private long startTime;
        private float duration;

        public Scroller(Context context)
        {
        }

        public bool IsFinished { get; private set; } = true;

        public int CurrX { get; private set; }

        public int CurrY { get; private set; }

        public void Fling(int startX, int startY, int velocityX, int velocityY, int minX, int maxX, int minY, int maxY)
        {
            var velocity = Math.Sqrt((double)velocityX * velocityX + (double)velocityY * velocityY);
            var deceleration = Deceleration * Display.Main.Density;
            var distance = velocity * velocity / (2 * deceleration);
            this.startX = this.CurrX = startX;
            this.startY = this.CurrY = startY;
            this.finalX = velocity == 0 ? startX : Math.Max(minX, Math.Min(maxX, startX + (int)Math.Round(distance * velocityX / velocity)));
            this.finalY = velocity == 0 ? startY : Math.Max(minY, Math.Min(maxY, startY + (int)Math.Round(distance * velocityY / velocity)));
            this.duration = (float)(velocity / deceleration * 1000);
            this.startTime = SystemClock.UptimeMillis();
            this.IsFinished = false;
        }

        /// <summary>
        /// Moves the current position to where the fling is now; false once it had finished before.
        /// </summary>
        public bool ComputeScrollOffset()
        {
            if (this.IsFinished)
            {
                return false;
            }

            var elapsed = SystemClock.UptimeMillis() - this.startTime;
            if (elapsed >= this.duration)
            {
                this.CurrX = this.finalX;
                this.CurrY = this.finalY;
                this.IsFinished = true;
                return true;
            }

            var progress = elapsed / this.duration;
            var travelled = progress * (2 - progress);
            this.CurrX = this.startX + (int)Math.Round((this.finalX - this.startX) * travelled);
            this.CurrY = this.startY + (int)Math.Round((this.finalY - this.startY) * travelled);
            return true;
        }

        public void ForceFinished(bool finished)
        {
            this.IsFinished = finished;
        }
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(string text, ToastLength duration)
        {
            this.Text = text;
            this.Duration = duration;
        }

        /// <summary>
        /// Every text shown, oldest first.
        /// </summary>
        public static IList<string> Shown { get; } = new List<string>();

        public string Text { get; }

        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text, duration);
        }

        public void Show()
        {
            lock (Shown)
            {
                // The text is recorded in Shown rather than displayed, and MakeText ignores the
                // context.
                Shown.Add(this.Text);
            }
        }
    }
}

namespace AndroidX.Core.Widget
{
    /// <summary>
    /// The view lays out like a FrameLayout, with no scrolling, and FillViewport is stored but has
    /// no effect. AndroidX scrolls its child and stretches it to the viewport when FillViewport is
    /// set.
    /// </summary>
    public class NestedScrollView : Android.Widget.FrameLayout
    {
        public NestedScrollView(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Whether the content is stretched to at least the height of the scroll view.
        /// </summary>
        public bool FillViewport { get; set; }
    }
}
