// Stand-in for Xamarin.Forms.Platform.Android: the renderers, which bind a Xamarin.Forms element to
// an Android view, keep the element's children rendered and lay them out at the element's bounds.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AListView = Android.Widget.ListView;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(Page), typeof(PageRenderer))]
[assembly: ExportRenderer(typeof(ScrollView), typeof(ScrollViewRenderer))]
[assembly: ExportRenderer(typeof(Label), typeof(LabelRenderer))]
[assembly: ExportRenderer(typeof(Entry), typeof(EntryRenderer))]
[assembly: ExportRenderer(typeof(Picker), typeof(PickerRenderer))]
[assembly: ExportRenderer(typeof(ImageButton), typeof(ImageButtonRenderer))]
[assembly: ExportRenderer(typeof(TableView), typeof(TableViewRenderer))]
[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(WebViewRenderer))]
[assembly: ExportRenderer(typeof(Cell), typeof(CellRenderer))]
[assembly: ExportRenderer(typeof(ViewCell), typeof(ViewCellRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);

        void SetElement(VisualElement element);

        void UpdateLayout();
    }

    public class ElementChangedEventArgs<TElement> : EventArgs
        where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            this.OldElement = oldElement;
            this.NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement)
            : base(oldElement, newElement)
        {
        }
    }

    /// <summary>
    /// Keeps a renderer for each visual child of an element inside the host view, following the
    /// element's children, and lays them out at the children's bounds.
    /// </summary>
    internal sealed class Packager
    {
        private readonly ViewGroup host;
        private readonly Dictionary<VisualElement, IVisualElementRenderer> children = new Dictionary<VisualElement, IVisualElementRenderer>();
        private VisualElement element;

        public Packager(ViewGroup host)
        {
            this.host = host;
        }

        public void Load(VisualElement element)
        {
            if (this.element != null)
            {
                this.element.ChildAdded -= this.OnChildAdded;
                this.element.ChildRemoved -= this.OnChildRemoved;
                this.children.Values.ToList().ForEach(renderer => this.host.RemoveView(renderer.View));
                this.children.Clear();
            }

            this.element = element;
            if (element != null)
            {
                element.ChildAdded += this.OnChildAdded;
                element.ChildRemoved += this.OnChildRemoved;
                foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>().ToList())
                {
                    this.Add(child);
                }
            }
        }

        public void Layout()
        {
            foreach (var pair in this.children)
            {
                var bounds = pair.Key.Bounds;
                var view = pair.Value.View;
                var left = (int)Math.Round(this.host.Context.ToPixels(bounds.X));
                var top = (int)Math.Round(this.host.Context.ToPixels(bounds.Y));
                var width = (int)Math.Round(this.host.Context.ToPixels(Math.Max(0, bounds.Width)));
                var height = (int)Math.Round(this.host.Context.ToPixels(Math.Max(0, bounds.Height)));
                view.Measure(Platform.Exactly(width), Platform.Exactly(height));
                view.Layout(left, top, left + width, top + height);
            }
        }

        private void Add(VisualElement child)
        {
            var renderer = Platform.GetRenderer(child) ?? Platform.CreateRendererWithContext(child, this.host.Context);
            (renderer.View.Parent as ViewGroup)?.RemoveView(renderer.View);
            this.host.AddView(renderer.View);
            this.children[child] = renderer;
        }

        private void OnChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement child)
            {
                this.Add(child);
            }
        }

        private void OnChildRemoved(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement child && this.children.TryGetValue(child, out var renderer))
            {
                this.host.RemoveView(renderer.View);
                this.children.Remove(child);
            }
        }
    }

    public abstract class FormsViewGroup : ViewGroup
    {
        protected FormsViewGroup(Context context)
            : base(context)
        {
        }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer
        where TElement : VisualElement
    {
        private readonly Packager packager;

        protected VisualElementRenderer(Context context)
            : base(context)
        {
            this.packager = new Packager(this);
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => this.Element;

        public AView View => this;

        /// <summary>
        /// Whether the renderer creates and lays out renderers for the element's children.
        /// </summary>
        protected bool AutoPackage { get; set; } = true;

        /// <summary>
        /// Binds the renderer to an element, unbinding the one before.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            var oldElement = this.Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= this.ElementPropertyChanged;
            }

            this.Element = (TElement)element;
            if (element != null)
            {
                element.PropertyChanged += this.ElementPropertyChanged;
                Platform.SetRenderer(element, this);
            }

            this.OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, this.Element));
            if (this.AutoPackage)
            {
                this.packager.Load(element);
            }
        }

        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            this.Measure(MeasureSpec.MakeMeasureSpec(widthConstraint, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(heightConstraint, MeasureSpecMode.AtMost));
            return new SizeRequest(new Size(this.MeasuredWidth, this.MeasuredHeight));
        }

        public void UpdateLayout()
        {
            this.packager.Layout();
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            if (e.NewElement != null && e.NewElement.BackgroundColor != Color.Default)
            {
                this.SetBackgroundColor(e.NewElement.BackgroundColor.ToAndroid());
            }
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                this.SetBackgroundColor(this.Element.BackgroundColor.ToAndroid());
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            this.UpdateLayout();
        }

        private void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnElementPropertyChanged(sender, e);
        }
    }

    /// <summary>
    /// Draws an element that has no renderer of its own, through its children.
    /// </summary>
    internal sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context)
            : base(context)
        {
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// Shows the element through one native control, which fills the renderer.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : Xamarin.Forms.View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context)
            : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        public override SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            if (this.Control == null)
            {
                return base.GetDesiredSize(widthConstraint, heightConstraint);
            }

            this.Control.Measure(MeasureSpec.MakeMeasureSpec(widthConstraint, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(heightConstraint, MeasureSpecMode.AtMost));
            return new SizeRequest(new Size(this.Control.MeasuredWidth, this.Control.MeasuredHeight));
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (this.Control != null)
            {
                this.RemoveView(this.Control);
            }

            this.Control = control;
            this.AddView(control);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            if (this.Control != null)
            {
                this.Control.Measure(Platform.Exactly(r - l), Platform.Exactly(b - t));
                this.Control.Layout(0, 0, r - l, b - t);
            }
        }
    }

    /// <summary>
    /// Shows a label's text at its font size, so that Xamarin.Forms layout gets the text's size.
    /// </summary>
    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (this.Control == null)
                {
                    this.SetNativeControl(new TextView(this.Context));
                }

                this.UpdateText();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName || e.PropertyName == Label.FontSizeProperty.PropertyName)
            {
                this.UpdateText();
            }
        }

        /// <summary>
        /// The stub copies only the text (formatted text flattened to a plain string) and the font
        /// size to the TextView; the real renderer also applies text color, font attributes,
        /// alignment and line breaking.
        /// </summary>
        private void UpdateText()
        {
            this.Control.SetText(this.Element.FormattedText?.ToString() ?? this.Element.Text, TextView.BufferType.Normal);
            this.Control.TextSize = (float)this.Element.FontSize;
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Text flows only from the Entry to the EditText here: typing into the control never
        /// changes Entry.Text. The real renderer writes edits back and also applies placeholder,
        /// keyboard and color.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (this.Control == null)
                {
                    this.SetNativeControl(new EditText(this.Context));
                }

                this.Control.SetText(e.NewElement.Text, TextView.BufferType.Normal);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName)
            {
                this.Control?.SetText(this.Element.Text, TextView.BufferType.Normal);
            }
        }
    }

    /// <summary>
    /// Shows the chosen item, or the title while none is chosen; focused, it opens its list of items as a dialog,
    /// answered by <see cref="ItemResponder"/> with the index chosen (below 0 for none).
    /// </summary>
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// This hook does not exist on the real renderer, which shows its own dialog of the items.
        /// Here the choice comes only from this delegate. While it is null, OpenDialog reports the
        /// focus request as failed and nothing opens. An index outside 0..Items.Count-1 leaves
        /// SelectedIndex unchanged; for example, -1 or Items.Count keeps the old choice.
        /// </summary>
        public static Func<Picker, Task<int>> ItemResponder { get; set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                e.OldElement.FocusChangeRequested -= this.OpenDialog;
            }

            if (e.NewElement != null)
            {
                e.NewElement.FocusChangeRequested += this.OpenDialog;
                if (this.Control == null)
                {
                    this.SetNativeControl(new EditText(this.Context));
                }

                this.UpdatePicker();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName || e.PropertyName == Picker.TitleProperty.PropertyName)
            {
                this.UpdatePicker();
            }
        }

        private async void OpenDialog(object sender, VisualElement.FocusRequestArgs args)
        {
            var picker = this.Element;
            args.Result = args.Focus && ItemResponder != null;
            if (args.Result)
            {
                var index = await ItemResponder(picker);
                if (index >= 0 && index < picker.Items.Count)
                {
                    picker.SelectedIndex = index;
                }
            }
        }

        private void UpdatePicker()
        {
            var index = this.Element.SelectedIndex;
            this.Control.SetText(index >= 0 && index < this.Element.Items.Count ? this.Element.Items[index] : this.Element.Title, TextView.BufferType.Normal);
        }
    }

    /// <summary>
    /// An image button; a touch released on it clicks the element.
    /// </summary>
    public class ImageButtonRenderer : ImageView, IVisualElementRenderer
    {
        public ImageButtonRenderer(Context context)
            : base(context)
        {
        }

        public ImageButton Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => this.Element;

        AView IVisualElementRenderer.View => this;

        /// <summary>
        /// The stub never reads the button's Source, so no image is loaded into the view. The real
        /// renderer loads the image source, and applies corner radius and border.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            var oldElement = this.Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= this.ElementPropertyChanged;
            }

            this.Element = (ImageButton)element;
            if (element != null)
            {
                element.PropertyChanged += this.ElementPropertyChanged;
                Platform.SetRenderer(element, this);
            }

            this.OnElementChanged(new ElementChangedEventArgs<ImageButton>(oldElement, this.Element));
        }

        public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            this.Measure(MeasureSpec.MakeMeasureSpec(widthConstraint, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(heightConstraint, MeasureSpecMode.AtMost));
            return new SizeRequest(new Size(this.MeasuredWidth, this.MeasuredHeight));
        }

        public void UpdateLayout()
        {
            this.Layout(this.Left, this.Top, this.Right, this.Bottom);
        }

        /// <summary>
        /// A touch is treated as a click as soon as its Up action arrives, with no check that it
        /// lies inside the view. Only Clicked is sent, not the Pressed and Released events that the
        /// real renderer also raises.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up && this.Element?.IsEnabled == true)
            {
                ((IButtonController)this.Element).SendClicked();
            }

            return this.Element != null;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<ImageButton> e)
        {
            this.Clickable = e.NewElement != null;
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                this.SetBackgroundColor(this.Element.BackgroundColor.ToAndroid());
            }
        }

        private void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnElementPropertyChanged(sender, e);
        }
    }

    /// <summary>
    /// A scroll view whose content is rendered and laid out at the content's bounds.
    /// </summary>
    public class ScrollViewRenderer : AndroidX.Core.Widget.NestedScrollView, IVisualElementRenderer
    {
        private readonly Packager packager;

        public ScrollViewRenderer(Context context)
            : base(context)
        {
            this.packager = new Packager(this);
        }

        public VisualElement Element { get; private set; }

        AView IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            var oldElement = this.Element;
            this.Element = element;
            if (element != null)
            {
                Platform.SetRenderer(element, this);
            }

            this.OnElementChanged(new VisualElementChangedEventArgs(oldElement, element));
            this.packager.Load(element);
        }

        public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            this.Measure(MeasureSpec.MakeMeasureSpec(widthConstraint, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(heightConstraint, MeasureSpecMode.AtMost));
            return new SizeRequest(new Size(this.MeasuredWidth, this.MeasuredHeight));
        }

        public void UpdateLayout()
        {
            this.packager.Layout();
        }

        /// <summary>
        /// A horizontal ScrollView only hides the vertical scroll bar here. The real renderer wraps
        /// horizontal content in a horizontal scroll view and answers ScrollToRequested, which this
        /// stub ignores.
        /// </summary>
        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
            this.VerticalScrollBarEnabled = (e.NewElement as ScrollView)?.Orientation != ScrollOrientation.Horizontal;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            this.UpdateLayout();
        }
    }

    /// <summary>
    /// Shows a Xamarin.Forms WebView in an Android WebView: loads its source, raises its Navigating
    /// and Navigated events, and evaluates its scripts.
    /// </summary>
    public class WebViewRenderer : ViewRenderer<Xamarin.Forms.WebView, AWebView>, IWebViewDelegate
    {
        public WebViewRenderer(Context context)
            : base(context)
        {
        }

        void IWebViewDelegate.LoadHtml(string html, string baseUrl)
        {
            this.Control.LoadDataWithBaseURL(baseUrl, html, "text/html", "UTF-8", null);
        }

        void IWebViewDelegate.LoadUrl(string url)
        {
            if (!this.SendNavigating(url))
            {
                this.Control.LoadUrl(url);
            }
        }

        internal bool SendNavigating(string url)
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)this.Element)?.SendNavigating(args);
            return args.Cancel;
        }

        internal void SendNavigated(string url, WebNavigationResult result)
        {
            var args = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, result);
            ((IWebViewController)this.Element)?.SendNavigated(args);
        }

        protected virtual global::Android.Webkit.WebViewClient GetWebViewClient()
        {
            return new FormsWebViewClient(this);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement is IWebViewController oldController)
            {
                oldController.EvaluateJavaScriptRequested -= this.Evaluate;
                oldController.ReloadRequested -= this.Reload;
            }

            if (e.NewElement is IWebViewController controller)
            {
                if (this.Control == null)
                {
                    var webView = new AWebView(this.Context);
                    webView.SetWebViewClient(this.GetWebViewClient());
                    this.SetNativeControl(webView);
                }

                // Only script evaluation and reload requests are handled. The real renderer also
                // answers the controller's GoBack and GoForward requests, which are not subscribed
                // here.
                controller.EvaluateJavaScriptRequested += this.Evaluate;
                controller.ReloadRequested += this.Reload;
                e.NewElement.Source?.Load(this);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Xamarin.Forms.WebView.SourceProperty.PropertyName)
            {
                this.Element.Source?.Load(this);
            }
        }

        private Task<string> Evaluate(string script)
        {
            var result = new ValueCallback();
            this.Control.EvaluateJavascript(script, result);
            return result.Result.Task;
        }

        private void Reload(object sender, EventArgs e)
        {
            this.Control.LoadUrl(this.Control.Url);
        }

        private sealed class ValueCallback : Java.Lang.Object, global::Android.Webkit.IValueCallback
        {
            public TaskCompletionSource<string> Result { get; } = new TaskCompletionSource<string>();

            public void OnReceiveValue(Java.Lang.Object value)
            {
                this.Result.TrySetResult(value?.ToString());
            }
        }
    }

    /// <summary>
    /// Tells the Xamarin.Forms WebView of navigations: the page may cancel one, and each finished
    /// load is reported as a success unless an error came in.
    /// </summary>
    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        private readonly WebViewRenderer renderer;
        private bool failed;

        public FormsWebViewClient(WebViewRenderer renderer)
        {
            this.renderer = renderer;
        }

        protected FormsWebViewClient(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override bool ShouldOverrideUrlLoading(AWebView view, global::Android.Webkit.IWebResourceRequest request)
        {
            return this.renderer?.SendNavigating(request.Url.ToString()) == true;
        }

        public override void OnPageStarted(AWebView view, string url, global::Android.Graphics.Bitmap favicon)
        {
            this.failed = false;
        }

        public override void OnReceivedError(AWebView view, global::Android.Webkit.IWebResourceRequest request, global::Android.Webkit.WebResourceError error)
        {
            this.failed = true;
        }

        public override void OnPageFinished(AWebView view, string url)
        {
            this.renderer?.SendNavigated(url, this.failed ? WebNavigationResult.Failure : WebNavigationResult.Success);
        }
    }

    /// <summary>
    /// Makes the native view of a cell: an image beside the cell's text and detail.
    /// </summary>
    public class CellRenderer : IRegisterable
    {
        private TextView text;
        private TextView detail;

        protected Cell Cell { get; set; }

        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            if (this.Cell != null)
            {
                this.Cell.PropertyChanged -= this.CellPropertyChanged;
            }

            this.Cell = item;
            item.PropertyChanged += this.CellPropertyChanged;
            return this.GetCellCore(item, convertView, parent, context);
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            var cell = new LinearLayout(context);
            var texts = new LinearLayout(context) { Orientation = Orientation.Vertical };
            this.text = new TextView(context);
            this.detail = new TextView(context);
            // The image view is added empty and never filled. Every cell type uses this one
            // renderer unless it has its own export, whereas the real platform has separate text
            // and image cell renderers.
            cell.AddView(new ImageView(context));
            cell.AddView(texts);
            texts.AddView(this.text);
            texts.AddView(this.detail);
            this.UpdateText();
            return cell;
        }

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TextCell.TextProperty.PropertyName || e.PropertyName == TextCell.DetailProperty.PropertyName || e.PropertyName == TextCell.TextColorProperty.PropertyName)
            {
                this.UpdateText();
            }
        }

        private void UpdateText()
        {
            if (this.Cell is TextCell cell && this.text != null)
            {
                this.text.SetText(cell.Text, TextView.BufferType.Normal);
                this.detail.SetText(cell.Detail, TextView.BufferType.Normal);
                if (cell.TextColor != Color.Default)
                {
                    this.text.SetTextColor(cell.TextColor.ToAndroid());
                }
            }
        }

        private void CellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnCellPropertyChanged(sender, e);
        }
    }

    /// <summary>
    /// Renders the view of a ViewCell, sized to the cell's row.
    /// </summary>
    public class ViewCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            var cell = (ViewCell)item;
            var renderer = Platform.GetRenderer(cell.View) ?? Platform.CreateRendererWithContext(cell.View, context);
            return new Container(context, cell, renderer);
        }

        private sealed class Container : ViewGroup
        {
            private readonly ViewCell cell;
            private readonly IVisualElementRenderer renderer;

            public Container(Context context, ViewCell cell, IVisualElementRenderer renderer)
                : base(context)
            {
                this.cell = cell;
                this.renderer = renderer;
                (renderer.View.Parent as ViewGroup)?.RemoveView(renderer.View);
                this.AddView(renderer.View);
            }

            protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
                var width = MeasureSpec.GetSize(widthMeasureSpec);
                var height = this.cell.Height > 0
                    ? this.cell.Height
                    : this.cell.View.Measure(this.Context.FromPixels(width), double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
                this.SetMeasuredDimension(width, ResolveSize((int)this.Context.ToPixels(height), heightMeasureSpec));
            }

            protected override void OnLayout(bool changed, int l, int t, int r, int b)
            {
                this.cell.View.Layout(new Rectangle(0, 0, this.Context.FromPixels(r - l), this.Context.FromPixels(b - t)));
                this.renderer.View.Measure(Platform.Exactly(r - l), Platform.Exactly(b - t));
                this.renderer.View.Layout(0, 0, r - l, b - t);
            }
        }
    }

    /// <summary>
    /// The rows of a TableView: each section's title as a text cell, then its cells, each with a separator below.
    /// </summary>
    public class TableViewModelRenderer : BaseAdapter
    {
        private readonly Context context;
        private readonly TableView view;

        public TableViewModelRenderer(Context context, AListView listView, TableView view)
        {
            this.context = context;
            this.view = view;
        }

        public override int Count => this.Rows().Count();

        public override Java.Lang.Object GetItem(int position)
        {
            return this.GetCellForPosition(position)?.ToString();
        }

        /// <summary>
        /// Each call builds a new row and a new cell view, ignoring convertView. The separator is a
        /// bare view with no size or color set.
        /// </summary>
        public override AView GetView(int position, AView convertView, ViewGroup parent)
        {
            var cell = this.GetCellForPosition(position);
            var renderer = Registrar.Registered.GetHandlerForObject<CellRenderer>(cell);
            var row = new LinearLayout(this.context) { Orientation = Orientation.Vertical };
            row.AddView(renderer.GetCell(cell, null, parent, this.context));
            row.AddView(new AView(this.context));
            return row;
        }

        protected virtual Cell GetCellForPosition(int position)
        {
            return this.Rows().ElementAtOrDefault(position);
        }

        private IEnumerable<Cell> Rows()
        {
            foreach (var section in this.view.Root ?? Enumerable.Empty<TableSection>())
            {
                yield return new TextCell { Text = section.Title, TextColor = section.TextColor };
                foreach (var cell in section)
                {
                    yield return cell;
                }
            }
        }
    }

    public class TableViewRenderer : ViewRenderer<TableView, AListView>
    {
        public TableViewRenderer(Context context)
            : base(context)
        {
        }

        protected virtual TableViewModelRenderer GetModelRenderer(AListView listView, TableView view)
        {
            return new TableViewModelRenderer(this.Context, listView, view);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                ((ITableViewController)e.OldElement).ModelChanged -= this.OnModelChanged;
            }

            if (e.NewElement != null)
            {
                if (this.Control == null)
                {
                    this.SetNativeControl(new AListView(this.Context));
                }

                // Row taps are not wired to anything here, so tapping a row does not select or tap
                // its cell as it would with the real table view renderer.
                this.Control.Adapter = this.GetModelRenderer(this.Control, e.NewElement);
                ((ITableViewController)e.NewElement).ModelChanged += this.OnModelChanged;
            }
        }

        private void OnModelChanged(object sender, EventArgs e)
        {
            (this.Control.Adapter as BaseAdapter)?.NotifyDataSetChanged();
        }
    }
}
