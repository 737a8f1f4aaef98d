/*
 * Lays out a grid of adapter-supplied cells and decorations, pinning the first FrozenRows rows and
 * FrozenColumns columns while the rest scrolls. OnLayout records each cell's table rectangle from
 * summed widths and heights. ScrollBy then clamps contentOffset, gives a child view only to
 * entries whose shifted rectangle meets the viewport, and removes the rest. Removed children are
 * pooled by view-type tag and offered back to the adapter. Touches scroll by finger deltas, report
 * short taps as row and column clicks, and start the flinger on fast releases. Until a layout pass
 * clears NeedsRelayout, scrolling only updates the offset.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using ValsaNix.Droid.CustomRenderers.Adhoc.Adapter;
using ValsaNix.Droid.CustomRenderers.Adhoc.Attributes;
using ValsaNix.Droid.CustomRenderers.Adhoc.Listener;
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaNix.ViewModels.Adhoc;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Point = Xamarin.Forms.Point;
using Rectangle = Xamarin.Forms.Rectangle;
using Size = Xamarin.Forms.Size;

namespace ValsaNix.Droid.CustomRenderers.Adhoc.View
{
    public class TableFixHeaders : ViewGroup, IEnableLogger, IGridLayoutManager
    {
        /// <summary>
        /// Tap limits: under 2 pixels of travel on each axis in adjusted coordinates, and under 500
        /// ms from DownTime to EventTime.
        /// </summary>
        private static readonly int ThresholdValueClicked = 2;
        private static readonly int ThresholdValueClickedTime = 500;
        /// <summary>
        /// System fling limits in pixels per second: releases slower than the minimum on both axes
        /// do not fling, and tracked velocity is capped at the maximum.
        /// </summary>
        private readonly int minimumVelocity;
        private readonly int maximumVelocity;
        private readonly Flinger flinger;
        /// <summary>
        /// Distance a finger must travel from its down point before the gesture is taken from child
        /// views.
        /// </summary>
        private readonly int touchSlop;

        /// <summary>
        /// Last raw screen position; the intercept and touch handlers share it, so the first Move
        /// after an intercept is measured from the down point.
        /// </summary>
        private int currentX;
        private int currentY;
        /// <summary>
        /// Velocity sampled at the last Move; it is reset on Up so a later release without movement
        /// cannot fling.
        /// </summary>
        private int velocityX;
        private int velocityY;

        private ITableAdapter adapter;
        /// <summary>
        /// Scroll position in pixels; ScrollBy keeps each axis between zero and the total size
        /// minus the viewport.
        /// </summary>
        private Point contentOffset;
        /// <summary>
        /// One entry per cell, rebuilt on each full layout; an entry's View is non-null only while
        /// the cell is on screen.
        /// </summary>
        private readonly IDictionary<IndexPath, ITableAttributes> attributes = new Dictionary<IndexPath, ITableAttributes>();
        /// <summary>
        /// Keyed by cell and identifier, so duplicate pairs keep only the last decoration.
        /// </summary>
        private readonly IDictionary<(IndexPath, string), DecorationAttributes> decorationAttributes = new Dictionary<(IndexPath, string), DecorationAttributes>();
        private int width;
        private int height;

        private Recycler recycler;

        private TableAdapterDataSetObserver tableAdapterDataSetObserver;
        private VelocityTracker velocityTracker;

        /// <summary>
        /// Down position in unscrolled table coordinates, used for the tap test and the row and
        /// column lookup.
        /// </summary>
        private float motionDownX;
        private float motionDownY;

        public TableFixHeaders(Context context)
            : this(context, null)
        {
        }

        public TableFixHeaders(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // Starts true so the first layout builds the table; scrolls before then only store the
            // offset.
            NeedsRelayout = true;
            flinger = new Flinger(context, this);
            var configuration = ViewConfiguration.Get(context);
            touchSlop = configuration.ScaledTouchSlop;
            minimumVelocity = configuration.ScaledMinimumFlingVelocity;
            maximumVelocity = configuration.ScaledMaximumFlingVelocity;

            SetWillNotDraw(false);
        }

        public IOnItemClickListener OnItemClickListener { get; set; }

        public bool NeedsRelayout { get; set; }

        /// <summary>
        /// Anchored at the origin because entry rectangles are already shifted into view
        /// coordinates.
        /// </summary>
        public Rectangle VisibleRect => new Rectangle(0, 0, width, height);

        public ITableAdapter Adapter
        {
            get => adapter;
            set
            {
                // Detaches the previous adapter's observer so its changes no longer reach this
                // view.
                if (adapter != null)
                {
                    adapter.UnregisterDataSetObserver(tableAdapterDataSetObserver);
                }
                adapter = value;
                tableAdapterDataSetObserver = new TableAdapterDataSetObserver(this);
                adapter.RegisterDataSetObserver(tableAdapterDataSetObserver);

                // A fresh pool drops views of the old adapter's types; the offset returns to the
                // top-left and the next layout rebuilds the table.
                recycler = new Recycler();
                contentOffset = Point.Zero;
                NeedsRelayout = true;
                RequestLayout();
            }
        }

        /// <summary>
        /// Column-major order: every row of column 0, then column 1, and so on; empty when either
        /// count is zero.
        /// </summary>
        public IList<IndexPath> GetIndexPaths()
        {
            return Enumerable.Range(0, adapter.ColumnCount)
                .SelectMany(column => Enumerable.Range(0, adapter.RowCount)
                .Select(row => new IndexPath(row, column))).ToList();
        }

        /// <summary>
        /// An index one past the last column or row has no entry and yields a zero-width rectangle
        /// at the last column's right edge or a zero-height one under the last row; widths [100,
        /// 80] with no scroll give (0, 2) at X 180. Other missing indexes rethrow.
        /// </summary>
        public Rectangle GetRectFor(IndexPath indexPath)
        {
            try
            {
                return attributes[indexPath].GetRectForOffset(contentOffset, this);
            }
            catch (KeyNotFoundException)
            {
                if (indexPath.Column == adapter.ColumnCount)
                {
                    // For (RowCount, ColumnCount) this lands on (RowCount, ColumnCount - 1), which
                    // the row branch resolves.
                    var rect = GetRectFor(new IndexPath(indexPath.Row, indexPath.Column - 1));
                    return new Rectangle(rect.Right, rect.Top, 0, rect.Height);
                }
                if (indexPath.Row == adapter.RowCount)
                {
                    var rect = GetRectFor(new IndexPath(indexPath.Row - 1, indexPath.Column));
                    return new Rectangle(rect.Left, rect.Bottom, rect.Width, 0);
                }
                throw;
            }
        }

        /// <summary>
        /// Lets taps reach child views and takes the gesture once a Move strays past touch slop on
        /// either axis.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            var intercept = false;
            switch (ev.Action)
            {
                case MotionEventActions.Down:
                    // Recorded here because OnTouchEvent may not see this Down when a child
                    // consumes it.
                    currentX = (int)ev.RawX;
                    currentY = (int)ev.RawY;

                    break;
                case MotionEventActions.Move:
                    var x = (int)ev.RawX;
                    var y = (int)ev.RawY;
                    var moveX = Math.Abs(currentX - x);
                    var moveY = Math.Abs(currentY - y);

                    if (moveX > touchSlop || moveY > touchSlop)
                    {
                        intercept = true;
                    }

                    break;
            }

            return intercept;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if(velocityTracker == null)
            {
                velocityTracker = VelocityTracker.Obtain();
            }

            velocityTracker.AddMovement(e);

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    
                    // Stored in table coordinates so the tap test and row and column lookup ignore
                    // scrolling.
                    motionDownX = GetActualMotionX(e);
                    motionDownY = GetActualMotionY(e);
                    
                    // A new touch halts a running fling.
                    if (!flinger.IsFinished)
                    {
                        flinger.ForceFinished();
                    }

                    currentX = (int)e.RawX;
                    currentY = (int)e.RawY;

                    break;
                case MotionEventActions.Move:
                    var x = (int)e.RawX;
                    var y = (int)e.RawY;
                    // Previous minus current: dragging the finger 30 pixels left raises
                    // contentOffset.X by 30, revealing columns further right.
                    var moveX = currentX - x;
                    var moveY = currentY - y;

                    currentX = x;
                    currentY = y; 

                    var tracker = velocityTracker;
                    tracker.ComputeCurrentVelocity(1000, maximumVelocity); 
                    velocityX = (int)tracker.XVelocity;
                    velocityY = (int)tracker.YVelocity;

                    ScrollBy(moveX, moveY);
                    break;
                case MotionEventActions.Up:
                    var actualX = GetActualMotionX(e);
                    var actualY = GetActualMotionY(e);

                    // A tap is still followed by the fling check below.
                    if (Math.Abs(actualX - motionDownX) < ThresholdValueClicked
                        && Math.Abs(actualY - motionDownY) < ThresholdValueClicked
                        && e.EventTime - e.DownTime < ThresholdValueClickedTime)
                    {
                        PerformItemClick();
                    }

                    // The fling is bounded by the same limits ScrollBy clamps to.
                    if (Math.Abs(velocityX) > minimumVelocity || Math.Abs(velocityY) > minimumVelocity)
                    {
                        var maxX = Math.Max(0, adapter.ColumnWidths.Sum() - width);
                        var maxY = Math.Max(0, adapter.RowHeights.Sum() - height);
                        flinger.Start((int)contentOffset.X, (int)contentOffset.Y, velocityX, velocityY, (int)maxX, (int)maxY);
                    }
                    else
                    {
                        if (velocityTracker != null)
                        {
                            velocityTracker.Recycle();
                            velocityTracker = null;
                        }
                    }
                    velocityX = velocityY = 0;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Before the first layout the offset is stored unclamped and OnLayout's ScrollBy(0, 0)
        /// clamps it; afterwards the target becomes a relative scroll.
        /// </summary>
        public override void ScrollTo(int x, int y)
        {
            if (NeedsRelayout)
            {
                contentOffset = new Point(x, y);
            }
            else
            {
                ScrollBy((int)(x - contentOffset.X), (int)(y - contentOffset.Y));
            }
        }

        public override void ScrollBy(int x, int y)
        {
            // Limits floor at zero: columns summing to 1000 in a 400-wide view allow X 0 to 600,
            // so 550 plus 100 gives 600.
            var maxX = Math.Max(0d, adapter.ColumnWidths.Sum() - width);
            var maxY = Math.Max(0d, adapter.RowHeights.Sum() - height);
            contentOffset = new Point(
                Math.Max(Math.Min(contentOffset.X + x, maxX), 0),
                Math.Max(Math.Min(contentOffset.Y + y, maxY), 0));

            // While a rebuild is pending only the offset changes; OnLayout positions the views.
            if (NeedsRelayout)
            {
            }
            else
            {
                var visibleRect = VisibleRect;
                LayoutCells(visibleRect);
                // Decorations are laid out after cells.
                LayoutDecorations(visibleRect);
                Invalidate();

                AwakenScrollBars();
            }
        }

        /// <summary>
        /// Every removal through here, including from ResetTable and the layout passes, files the
        /// view in the recycler under its view-type tag.
        /// </summary>
        public override void RemoveView(global::Android.Views.View view)
        {
            base.RemoveView(view);

            var type = (string) view.GetTag(Resource.Id.ItemViewType);
            recycler.AddRecycledView(view, type);
        }

        /// <summary>
        /// The thumb covers only the track past the frozen columns: width 400, frozen 100 and
        /// unfrozen columns of 900 give 300 / 900 * 300 = 100 pixels.
        /// </summary>
        protected override int ComputeHorizontalScrollExtent()
        {
            var sumFrozenWidth = adapter.ColumnWidths.Take(adapter.FrozenColumns).Sum();
            var horScrollRange = width - sumFrozenWidth;
            var sumUnfreezenWidth = adapter.ColumnWidths.Skip(adapter.FrozenColumns).Sum();
            return (int)Math.Round(horScrollRange / sumUnfreezenWidth * horScrollRange);
        }

        /// <summary>
        /// Continuing with total width 1000: offset 300 is half the 600 range, the thumb travels
        /// 300 - 100 = 200, so the result is 100 + 100 = 200.
        /// </summary>
        protected override int ComputeHorizontalScrollOffset()
        {
            var sumFrozenWidth = adapter.ColumnWidths.Take(adapter.FrozenColumns).Sum();

            var horScrollRange = width - sumFrozenWidth;
            var fullHorScrollRange = adapter.ColumnWidths.Sum() - width;
            var currentHorScrollRatio = contentOffset.X / fullHorScrollRange;
            var horThumbRange = horScrollRange - ComputeHorizontalScrollExtent();
            return (int)(sumFrozenWidth + Math.Round(currentHorScrollRatio * horThumbRange));
        }

        /// <summary>
        /// The track spans the view width, so extent and offset are in view pixels.
        /// </summary>
        protected override int ComputeHorizontalScrollRange()
        {
            return width;
        }

        protected override int ComputeVerticalScrollExtent()
        {
            var sumFrozenHeight = adapter.RowHeights.Take(adapter.FrozenRows).Sum();
            var verScrollRange = height - sumFrozenHeight;
            var sumUnfreezenHeight = adapter.RowHeights.Skip(adapter.FrozenRows).Sum();
            return (int)Math.Round(verScrollRange / sumUnfreezenHeight * verScrollRange);
        }

        protected override int ComputeVerticalScrollOffset()
        {
            var sumFrozenHeight = adapter.RowHeights.Take(adapter.FrozenRows).Sum();

            var verScrollRange = height - sumFrozenHeight;
            var fullVerScrollRange = adapter.RowHeights.Sum() - height;
            var currentVerScrollRatio = contentOffset.Y / fullVerScrollRange;
            var verThumbRange = verScrollRange - ComputeVerticalScrollExtent();
            return (int)(sumFrozenHeight + Math.Round(currentVerScrollRatio * verThumbRange));
        }

        protected override int ComputeVerticalScrollRange()
        {
            return height;
        }

        /// <summary>
        /// With an adapter, AtMost takes the smaller of offered and content size, Unspecified the
        /// content size, Exactly the offered size; AtMost 500 against columns summing to 320 gives
        /// 320.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var widthMode = MeasureSpec.GetMode(widthMeasureSpec);
            var heightMode = MeasureSpec.GetMode(heightMeasureSpec);
            var widthSize = MeasureSpec.GetSize(widthMeasureSpec);
            var heightSize = MeasureSpec.GetSize(heightMeasureSpec);

            int wantedWidth;
            int wantedHeight;
            if (adapter != null)
            {
                var calculatedWidth = adapter.ColumnWidths.Sum();
                if (widthMode == MeasureSpecMode.AtMost)
                {
                    wantedWidth = (int)Math.Min(widthSize, calculatedWidth);
                }
                else if (widthMode == MeasureSpecMode.Unspecified)
                {
                    wantedWidth = (int)calculatedWidth;
                }
                else
                {
                    wantedWidth = widthSize;
                }

                var calculatedHeight = adapter.RowHeights.Sum();
                if (heightMode == MeasureSpecMode.AtMost)
                {
                    wantedHeight = (int)Math.Min(heightSize, calculatedHeight);
                }
                else if (heightMode == MeasureSpecMode.Unspecified)
                {
                    wantedHeight = (int)calculatedHeight;
                }
                else
                {
                    wantedHeight = heightSize;
                }
            }
            else
            {
                if (heightMode == MeasureSpecMode.AtMost || widthMode == MeasureSpecMode.Unspecified)
                {
                    wantedWidth = 0;
                    wantedHeight = 0;
                }
                else
                {
                    wantedWidth = widthSize;
                    wantedHeight = heightSize;
                }
            }

            SetMeasuredDimension(wantedWidth, wantedHeight);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // changed is true on a bounds change, so resizing also rebuilds the table.
            if (NeedsRelayout || changed)
            {
                NeedsRelayout = false;
                ResetTable();

                if (adapter != null)
                {
                    // Stored before the ScrollBy below, whose clamping and visibility tests read
                    // them.
                    width = r - l;
                    height = b - t;

                    // Every cell gets an entry, but only visible cells get views.
                    foreach (var indexPath in GetIndexPaths())
                    {
                        attributes[indexPath] = CreateCell(indexPath);
                    }

                    var decorations = adapter.Decorations ?? new List<GridViewDecoration>();
                    foreach (var decoration in decorations)
                    {
                        decorationAttributes[(decoration.IndexPath, decoration.Identifier)] = new DecorationAttributes { Decoration = decoration };
                    }

                    // NeedsRelayout is already false, so this clamps any offset stored by ScrollTo
                    // and creates the visible views.
                    ScrollBy(0, 0);
                }
            }
        }

        /// <summary>
        /// The origin sums earlier widths and heights: widths [50, 70, 90] put column 2 at X 120,
        /// 90 wide. A frozen row with a scrolling column follows horizontal scroll, a frozen column
        /// with a scrolling row follows vertical scroll, and the corner never moves.
        /// </summary>
        private ITableAttributes CreateCell(IndexPath indexPath)
        {
            var size = new Size(adapter.ColumnWidths.ElementAtOrDefault(indexPath.Column), adapter.RowHeights.ElementAtOrDefault(indexPath.Row));
            var offset = new Point(adapter.ColumnWidths.Take(indexPath.Column).Sum(), adapter.RowHeights.Take(indexPath.Row).Sum());
            var origin = new Rectangle(offset, size);
            if (indexPath.Row < adapter.FrozenRows || indexPath.Column < adapter.FrozenColumns)
            {
                var columnScrollAxis = indexPath.Column >= adapter.FrozenColumns ? ScrollAxis.Horizontal : ScrollAxis.None;
                var scrollAxis = indexPath.Row >= adapter.FrozenRows ? ScrollAxis.Vertical : columnScrollAxis;
                return new FixedTableAttributes { Rect = origin, Axis = scrollAxis };
            }

            return new TableAttributes { Rect = origin, };
        }

        /// <summary>
        /// Same show-or-recycle pass as LayoutCells, for decorations.
        /// </summary>
        private void LayoutDecorations(Rectangle visibleRect)
        {
            decorationAttributes.Values.ForEach(attribute =>
            {
                var rect = attribute.GetRectForOffset(contentOffset, this);
                if (rect.IntersectsWith(visibleRect))
                {
                    if (attribute.View == null)
                    {
                        attribute.View = MakeDecoration(attribute.Decoration);
                    }
                    attribute.View.Layout((int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom);
                }
                else
                {
                    if (attribute.View != null)
                    {
                        RemoveView(attribute.View);
                        attribute.View = null;
                    }
                }
            });
        }

        /// <summary>
        /// A cell meeting the viewport gets a view if it lacks one and is positioned with truncated
        /// coordinates; one that left has its view recycled and cleared so it is rebuilt on return.
        /// </summary>
        private void LayoutCells(Rectangle visibleRect)
        {
            attributes.ForEach(pair =>
            {
                var rect = pair.Value.GetRectForOffset(contentOffset, this);
                if (rect.IntersectsWith(visibleRect))
                {
                    if (pair.Value.View == null)
                    {
                        pair.Value.View = MakeView(pair.Key.Row, pair.Key.Column);
                    }
                    pair.Value.View.Layout((int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom);
                }
                else
                {
                    if (pair.Value.View != null)
                    {
                        RemoveView(pair.Value.View);
                        pair.Value.View = null;
                    }
                }
            });
        }

        /// <summary>
        /// Removing the views recycles them; both tables are emptied before OnLayout repopulates
        /// them.
        /// </summary>
        private void ResetTable()
        {
            attributes.Values.ForEach(attributes =>
            {
                if (attributes.View != null)
                {
                    RemoveView(attributes.View);
                }
            });
            attributes.Clear();

            decorationAttributes.Values.ForEach(attributes =>
            {
                if (attributes.View != null)
                {
                    RemoveView(attributes.View);
                }
            });
            decorationAttributes.Clear();
            RemoveAllViews();
        }

        /// <summary>
        /// The adapter fills or replaces a pooled view of the cell's type. The corner is tested
        /// first because corner cells are also in a frozen row and column.
        /// </summary>
        private global::Android.Views.View MakeView(int row, int column)
        {
            var itemViewType = adapter.GetItemViewType(row, column);
            var reused = recycler.GetRecycledView(itemViewType);
            var view = adapter.GetView(row, column, reused, this);
            view.SetTag(Resource.Id.ItemViewType, itemViewType);
            view.SetTag(Resource.Id.Row, row);
            view.SetTag(Resource.Id.Column, column);

            var zIndex = 0;
            if (row < adapter.FrozenRows && column < adapter.FrozenColumns)
            {
                zIndex = ZIndex.HeaderCornerCell;
            }
            else if (row < adapter.FrozenRows)
            {
                zIndex = ZIndex.HeaderColumnCell;
            }
            else if (column < adapter.FrozenColumns)
            {
                zIndex = ZIndex.HeaderRowCell;
            }
            else
            {
                zIndex = ZIndex.ValueCell;
            }

            InsertView(view, zIndex);

            return view;
        }

        private global::Android.Views.View MakeDecoration(GridViewDecoration decoration)
        {
            // A pooled view is reused only if it is a GridDecorationView; the layer comes from the
            // decoration.
            var reused = recycler.GetRecycledView(decoration.Identifier) as GridDecorationView ?? new GridDecorationView(Context);
            reused.Decoration = decoration;
            reused.SetTag(Resource.Id.ItemViewType, decoration.Identifier);
            reused.SetTag(Resource.Id.Row, decoration.IndexPath.Row);
            reused.SetTag(Resource.Id.Column, decoration.IndexPath.Column);

            var zIndex = decoration.ZIndex;

            InsertView(reused, zIndex);
            return reused;
        }

        /// <summary>
        /// Keeps children sorted by ascending ZIndex tag, inserting before the first child whose
        /// tag is at least the new one, so higher values draw on top and ties go before existing
        /// children. Every child must carry the tag.
        /// </summary>
        private void InsertView(global::Android.Views.View view, int zIndex)
        {
            view.SetTag(Resource.Id.ZIndex, zIndex);
            for (var i = 0; i < ChildCount; i++)
            {
                global::Android.Views.View child = GetChildAt(i);
                int childZIndex = (int)child.GetTag(Resource.Id.ZIndex);
                if (zIndex > childZIndex)
                {
                    continue;
                }

                AddView(view, i);
                return;
            }
            AddView(view);
        }

        private float GetActualMotionX(MotionEvent e)
        {
            // Adds the scroll offset, except over the frozen columns which do not scroll, so the
            // position refers to the unscrolled table, matching the row and column sums.
            var frozenWidth = adapter.ColumnWidths.Take(adapter.FrozenColumns).Sum();
            return (float) (e.GetX() < frozenWidth ? e.GetX() : e.GetX() + contentOffset.X);
        }

        private float GetActualMotionY(MotionEvent e)
        {
            var frozenHeight = adapter.RowHeights.Take(adapter.FrozenRows).Sum();
            return (float)(e.GetY() < frozenHeight ? e.GetY() : e.GetY() + contentOffset.Y);
        }

        /// <summary>
        /// Reports the row and column under the down point, passing no view.
        /// </summary>
        private void PerformItemClick()
        {
            var touchRowIndex = GetTouchRowIndex();
            var touchColumnIndex = GetTouchColumnIndex();

            if (OnItemClickListener != null)
            {
                OnItemClickListener.OnItemClick(this, null, touchRowIndex, touchColumnIndex);
            }

            this.Log().Debug("click action");
            this.Log().Debug($"touchRowIndex: {touchRowIndex}");
            this.Log().Debug($"touchColumnIndex: {touchColumnIndex}");
        }

        /// <summary>
        /// Returns the first row whose cumulative bottom is at or below motionDownY: heights [40,
        /// 40, 40] and Y 85 give row 2, Y 40 gives row 0. Past the end gives the last row; no rows
        /// gives -1.
        /// </summary>
        private int GetTouchRowIndex()
        {
            var top = 0;
            for (var i = 0; i < adapter.RowHeights.Count(); i++)
            {
                top = (int)(top + adapter.RowHeights.ElementAtOrDefault(i));

                if (motionDownY <= top)
                {
                    return i;
                }
            }

            return adapter.RowHeights.Count() - 1;
        }

        /// <summary>
        /// Column counterpart of GetTouchRowIndex.
        /// </summary>
        private int GetTouchColumnIndex()
        {
            var left = 0;
            for (var i = 0; i < adapter.ColumnWidths.Count(); i++)
            {
                left = (int)(left + adapter.ColumnWidths.ElementAtOrDefault(i));

                if (motionDownX <= left)
                {
                    return i;
                }
            }

            return adapter.ColumnWidths.Count() - 1;
        }
    }

    /// <summary>
    /// Paints a decoration as a solid rectangle in its color.
    /// </summary>
    public class GridDecorationView : global::Android.Views.View {
        private GridViewDecoration decoration;

        public GridDecorationView(Context context) : base(context)
        {
        }

        public GridViewDecoration Decoration {
            get => decoration;
            set {
                decoration = value;
                SetBackgroundColor(decoration.Color.ToAndroid());
            }
        }
    }
}
