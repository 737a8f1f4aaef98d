// Stand-in for the phone's screen: the page Android shows, printed as numbered text, and the
// touches and keys that the commands tap N, type N text and pick N item stand for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Android.Views;
using MikePhil.Charting.Charts;
using MikePhil.Charting.Data;
using ValsaNix.Droid.CustomRenderers.Adhoc;
using ValsaNix.Models.AdHoc;
using ValsaNix.ViewModels.Adhoc;
using ValsaNix.Views.AdHoc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Entry = Xamarin.Forms.Entry;
using ChartEntry = MikePhil.Charting.Data.Entry;
using View = Xamarin.Forms.View;

namespace Stubs.Launcher
{
    /// <summary>
    /// One numbered thing on the screen and what the commands do to it.
    /// </summary>
    internal sealed class Target
    {
        public string Text;
        public int Depth;
        public Action Tap;
        public Action<string> Type;
        public Action<string> Pick;
        public Action Swipe;
    }

    /// <summary>
    /// Renders the shown page (or the open dialog over it) as lines; every line is numbered.
    /// </summary>
    internal sealed class Screen
    {
        private static readonly ConditionalWeakTable<object, Dictionary<object, View>> ItemViews = new ConditionalWeakTable<object, Dictionary<object, View>>();
        private List<Target> targets;

        /// <summary>
        /// The targets of the last render, numbered from 1.
        /// </summary>
        public IReadOnlyList<Target> Targets { get; private set; } = new List<Target>();

        public string Render(Page top, Dialog dialog)
        {
            this.targets = new List<Target>();
            var title = new StringBuilder();
            Page shownPage = null;
            if (dialog != null)
            {
                title.Append("dialog: ").Append(dialog.Title);
                if (dialog.Message != null)
                {
                    this.Add(0, dialog.Message);
                }

                if (dialog.HasEntry)
                {
                    this.Add(0, "entry: " + dialog.Text, type: text => dialog.Text = text);
                }

                for (var i = 0; i < dialog.Buttons.Count; i++)
                {
                    var index = i;
                    this.Add(0, "button: " + dialog.Buttons[i], () => dialog.Answer(index));
                }
            }
            else
            {
                var toolbar = new List<ToolbarItem>();
                var page = shownPage = this.Descend(top, title, toolbar);
                foreach (var item in toolbar)
                {
                    var name = string.IsNullOrEmpty(item.Text) ? (item.IconImageSource as FileImageSource)?.File ?? item.AutomationId : item.Text;
                    this.Add(0, "toolbar: " + name, () => ((IMenuItemController)item).Activate(), enabled: item.IsEnabled);
                }

                var search = page == null ? null : Shell.GetSearchHandler(page);
                if (search != null && search.SearchBoxVisibility != SearchBoxVisibility.Hidden)
                {
                    this.Add(0, $"search: {search.Placeholder} \"{search.Query}\"", type: text =>
                    {
                        search.Query = text;
                        ((ISearchHandlerController)search).QueryConfirmed();
                    });
                    this.Rows(1, search.ItemsSource, search.ItemTemplate, null, item => ((ISearchHandlerController)search).ItemSelected(item));
                }

                var count = this.targets.Count;
                if (page != null)
                {
                    this.Walk(page, 0, null);
                }

                if (page != null && this.targets.Count == count)
                {
                    this.Chart(page);
                }

                if (page != null && this.targets.Count == count)
                {
                    this.Add(0, "(drawn by the device)");
                }
            }

            this.Targets = this.targets;
            var lines = new StringBuilder().Append("== ").Append(title).Append(shownPage == null ? string.Empty : " (" + shownPage.GetType().Name + ")").AppendLine(" ==");
            for (var i = 0; i < this.targets.Count; i++)
            {
                lines.Append(' ', this.targets[i].Depth * 2).Append('[').Append(i + 1).Append("] ").AppendLine(this.targets[i].Text);
            }

            return lines.ToString();
        }

        /// <summary>
        /// Follows the containers down to the page they display, adding their menus and tabs; the
        /// toolbar holds the items of the pages on the way.
        /// </summary>
        private Page Descend(Page page, StringBuilder title, List<ToolbarItem> toolbar)
        {
            while (true)
            {
                if (!string.IsNullOrEmpty(page?.Title))
                {
                    title.Append(title.Length > 0 ? " / " : string.Empty).Append(page.Title);
                }

                toolbar.AddRange(page is Shell ? Enumerable.Empty<ToolbarItem>() : page?.ToolbarItems ?? Enumerable.Empty<ToolbarItem>());

                switch (page)
                {
                    case Shell shell:
                        (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
                        var controller = (IShellController)shell;
                        if (shell.CurrentPage == null || Shell.GetFlyoutBehavior(shell.CurrentPage) != FlyoutBehavior.Disabled)
                        {
                            foreach (var entry in controller.GenerateFlyoutGrouping().SelectMany(group => group))
                            {
                                var name = (entry as BaseShellItem)?.Title ?? (entry as MenuItem)?.Text ?? entry.AutomationId;
                                var current = entry == shell.CurrentItem || entry == shell.CurrentItem?.CurrentItem ? " *" : string.Empty;
                                this.Add(0, "menu: " + name + current, () => controller.OnFlyoutItemSelected(entry), enabled: (entry as BaseShellItem)?.IsEnabled ?? true);
                            }
                        }

                        var sections = shell.CurrentItem?.Items.Where(section => section.IsVisible).ToList() ?? new List<ShellSection>();
                        if (sections.Count > 1 && Shell.GetTabBarIsVisible(shell.CurrentPage ?? (Page)shell))
                        {
                            foreach (var section in sections)
                            {
                                this.Add(0, "tab: " + section.Title + (section == shell.CurrentItem.CurrentItem ? " *" : string.Empty), () => shell.CurrentItem.CurrentItem = section);
                            }
                        }

                        if (shell.CurrentPage == null)
                        {
                            return null;
                        }

                        page = shell.CurrentPage;
                        break;
                    case TabbedPage tabbed:
                        foreach (var child in tabbed.Children)
                        {
                            this.Add(0, "tab: " + child.Title + (child == tabbed.CurrentPage ? " *" : string.Empty), () => tabbed.CurrentPage = child);
                        }

                        page = tabbed.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        // The open flyout takes the detail page's place here, so only the menu's
                        // elements are listed while it is open, whereas on a phone the flyout is
                        // drawn over the detail page.
                        this.Add(0, "menu " + (flyout.IsPresented ? "(open)" : "(closed)"), () => flyout.IsPresented = !flyout.IsPresented);
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        break;
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        /// <summary>
        /// Adds the visible elements under the element. Inside a row (summary not null) plain
        /// labels go into the row's text instead of lines of their own.
        /// </summary>
        private void Walk(Element element, int depth, List<string> summary)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
            {
                return;
            }

            var enabled = (element as VisualElement)?.IsEnabled ?? true;
            switch (element)
            {
                case Label label:
                    var text = label.Text ?? string.Concat(label.FormattedText?.Spans.Select(span => span.Text) ?? Enumerable.Empty<string>());
                    var tap = Tapper(label);
                    if (summary != null && tap == null)
                    {
                        summary.Add(text);
                    }
                    else if (!string.IsNullOrWhiteSpace(text))
                    {
                        this.Add(depth, text, tap, enabled: enabled);
                    }

                    return;
                case Entry entry:
                    this.Add(depth, $"entry {entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}", type: value =>
                    {
                        entry.Text = value;
                        // Every typed value completes the entry at once, as if the return key
                        // followed the typing; on a phone Completed is raised only when the user
                        // presses that key.
                        entry.SendCompleted();
                    }, enabled: enabled);
                    return;
                case Editor editor:
                    this.Add(depth, $"editor {editor.Placeholder}: {editor.Text}", type: value =>
                    {
                        editor.Text = value;
                        editor.SendCompleted();
                    }, enabled: enabled);
                    return;
                case SearchBar searchBar:
                    this.Add(depth, $"search {searchBar.Placeholder}: {searchBar.Text}", type: value =>
                    {
                        searchBar.Text = value;
                        // Typing into a search bar also presses its search button each time, which
                        // a phone leaves to the user.
                        searchBar.OnSearchButtonPressed();
                    }, enabled: enabled);
                    return;
                case Button button:
                    this.Add(depth, "button: " + button.Text, button.SendClicked, enabled: enabled);
                    return;
                case ImageButton imageButton:
                    var source = (imageButton.Source as FileImageSource)?.File ?? imageButton.AutomationId ?? "image";
                    this.Add(depth, "button: " + source, ((IButtonController)imageButton).SendClicked, enabled: enabled);
                    return;
                case Switch toggle:
                    this.Add(depth, "switch " + (toggle.IsToggled ? "on" : "off"), () => toggle.IsToggled = !toggle.IsToggled, enabled: enabled);
                    return;
                case CheckBox check:
                    this.Add(depth, "check " + (check.IsChecked ? "on" : "off"), () => check.IsChecked = !check.IsChecked, enabled: enabled);
                    return;
                case Picker picker:
                    var items = picker.Items.ToList();
                    this.Add(depth, $"picker {picker.Title}: {picker.SelectedItem ?? (picker.SelectedIndex >= 0 ? items[picker.SelectedIndex] : null)} [{string.Join(" | ", items)}]", pick: value =>
                    {
                        var index = items.FindIndex(item => string.Equals(item, value, StringComparison.OrdinalIgnoreCase));
                        // Picking sets the index directly, by item text compared without case or
                        // else by a 1-based number, without opening the list that a tap on a
                        // phone's picker shows; a value matching neither throws.
                        picker.SelectedIndex = index >= 0 ? index : int.TryParse(value, out var number) && number > 0 && number <= items.Count ? number - 1 : throw new ArgumentException("no such item: " + value);
                    }, enabled: enabled);
                    return;
                case Image image:
                    if (summary != null && image.Source is FileImageSource file)
                    {
                        summary.Add("(" + file.File + ")");
                    }

                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        this.Add(depth, "(loading)");
                    }

                    return;
                case WebView web:
                    var shown = (Xamarin.Forms.Platform.Android.Platform.GetRenderer(web) as Xamarin.Forms.Platform.Android.WebViewRenderer)?.Control;
                    this.Add(depth, "web page: " + (shown?.Url == null ? (web.Source as UrlWebViewSource)?.Url ?? (web.Source as HtmlWebViewSource)?.BaseUrl ?? "(html)" : shown.Title + " · " + shown.Url));
                    if (!string.IsNullOrEmpty(shown?.Text))
                    {
                        this.Add(depth + 1, shown.Text.Length > 160 ? shown.Text.Substring(0, 160) + "…" : shown.Text);
                    }

                    foreach (var link in shown?.Links ?? new List<KeyValuePair<string, string>>())
                    {
                        this.Add(depth + 1, "link: " + link.Key, () => shown.SimulateNavigation(link.Value));
                    }

                    return;
                case ListView list:
                    if (list.IsPullToRefreshEnabled)
                    {
                        // A tap here stands for the pull-down drag a phone needs to start
                        // refreshing.
                        this.Add(depth, "pull to refresh", list.BeginRefresh, enabled: enabled);
                    }

                    this.ListRows(list, depth);
                    return;
                case RefreshView refresh:
                    // As for lists, a tap starts the refresh; the break, not a return, lets the
                    // refresh view's content be listed under it.
                    this.Add(depth, "pull to refresh", () => refresh.IsRefreshing = true, enabled: enabled);
                    break;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        this.Add(depth, "section: " + section.Title);
                        foreach (var cell in section)
                        {
                            this.Cell(cell, depth + 1, () => ((ITableViewController)table).Model.RowSelected(cell));
                        }
                    }

                    return;
                case GridView grid:
                    var rowIndex = 0;
                    foreach (var row in grid.Source ?? new List<IList<IGridCellModel>>())
                    {
                        var cells = row.ToList();
                        var texts = cells.Select(cell => string.Join(" ", this.Texts(this.Content(grid.DataTemplate, cell, grid)))).ToList();
                        var tappedRow = rowIndex++;
                        this.Add(depth, "grid row: " + string.Join(" | ", texts), pick: value =>
                        {
                            var index = texts.FindIndex(text => string.Equals(Regex.Replace(text, @"^\(\w+\) ", string.Empty), value, StringComparison.OrdinalIgnoreCase));
                            TapCell(grid, tappedRow, index >= 0 ? index : int.Parse(value) - 1);
                        });
                    }

                    return;
                case Xamarin.Forms.Maps.Map map:
                    foreach (var pin in map.Pins)
                    {
                        this.Add(depth, $"map pin: {pin.Label} ({pin.Position.Latitude}, {pin.Position.Longitude})");
                    }

                    return;
                case ItemsView itemsView:
                    var selectable = itemsView as SelectableItemsView;
                    Action<object> select = selectable == null || selectable.SelectionMode == SelectionMode.None ? (Action<object>)null
                        : item => selectable.SelectedItem = item;
                    if (!this.Rows(depth, itemsView.ItemsSource, itemsView.ItemTemplate, itemsView, select) && itemsView.EmptyView != null)
                    {
                        this.Walk(itemsView.EmptyView as View ?? new Label { Text = itemsView.EmptyView.ToString() }, depth, summary);
                    }

                    return;
            }

            var pans = (element as View)?.GestureRecognizers.OfType<PanGestureRecognizer>().ToList();
            // A swipe sends one pan update of 100 units in a single step, where a finger on a
            // phone sends a stream of pan updates as it moves.
            if (pans?.Count > 0)
            {
                // A swipe over the view: one pan from its start to its end.
                this.Add(depth, "swipe area", enabled: enabled).Swipe = () => pans.ForEach(pan =>
                {
                    ((IPanGestureController)pan).SendPanStarted(element, 1);
                    ((IPanGestureController)pan).SendPan(element, 0, 100, 1);
                    ((IPanGestureController)pan).SendPanCompleted(element, 1);
                });
            }

            if (element is View view && Tapper(view) != null)
            {
                var row = new List<string>();
                var target = this.Add(depth, string.Empty, Tapper(view), enabled: enabled);
                this.WalkChildren(element, depth + 1, row);
                target.Text = "tap: " + string.Join(" · ", row.Where(part => !string.IsNullOrWhiteSpace(part))) + target.Text;
                return;
            }

            this.WalkChildren(element, depth, summary);
        }

        private void WalkChildren(Element element, int depth, List<string> summary)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                this.Walk(child, depth, summary);
            }
        }

        private void ListRows(ListView list, int depth)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var group = 0; group < templated.Count; group++)
            {
                var groupIndex = group;
                if (!list.IsGroupingEnabled)
                {
                    this.Cell(templated[group], depth, () => list.NotifyRowTapped(groupIndex, templated[groupIndex]));
                    continue;
                }

                var members = templated.GetGroup(group);
                this.Cell(members.HeaderContent, depth, null);
                for (var row = 0; row < members.Count; row++)
                {
                    var rowIndex = row;
                    this.Cell(members[row], depth + 1, () => list.NotifyRowTapped(groupIndex, rowIndex, members[rowIndex]));
                }
            }
        }

        /// <summary>
        /// A row of a list or table: its texts on one line, its inner buttons, entries and switches under it.
        /// </summary>
        private void Cell(Cell cell, int depth, Action tap)
        {
            switch (cell)
            {
                case null:
                    return;
                case EntryCell entry:
                    this.Add(depth, $"entry {entry.Label}: {entry.Text}", type: value =>
                    {
                        entry.Text = value;
                        entry.SendCompleted();
                    }, enabled: entry.IsEnabled);
                    break;
                case SwitchCell toggle:
                    this.Add(depth, $"switch {(toggle.On ? "on" : "off")}: {toggle.Text}", () => toggle.On = !toggle.On, enabled: toggle.IsEnabled);
                    break;
                case TextCell text:
                    this.Add(depth, "row: " + text.Text + (string.IsNullOrEmpty(text.Detail) ? string.Empty : " · " + text.Detail), tap, enabled: text.IsEnabled);
                    break;
                case ViewCell viewCell:
                    this.Row(depth, viewCell.View, tap);
                    break;
            }

            // The actions a long press on the row offers.
            foreach (var action in cell.ContextActions)
            {
                this.Add(depth + 1, "action: " + action.Text, () => ((IMenuItemController)action).Activate(), enabled: action.IsEnabled);
            }
        }

        /// <summary>
        /// The rows of a collection (or search results) made from the template; false when there are none.
        /// </summary>
        private bool Rows(int depth, IEnumerable items, DataTemplate template, ItemsView owner, Action<object> select)
        {
            var any = false;
            foreach (var item in items?.Cast<object>().ToList() ?? new List<object>())
            {
                any = true;
                var view = this.Content(template, item, owner);
                var tap = Tapper(view);
                this.Row(depth, view, tap == null && select == null ? null : (Action)(() => (tap ?? (() => select(item)))()));
            }

            return any;
        }

        /// <summary>
        /// The view the template makes for the item, made once per owner and item.
        /// </summary>
        private View Content(DataTemplate template, object item, Element owner)
        {
            var views = ItemViews.GetOrCreateValue((object)owner ?? template ?? new object());
            if (item == null || !views.TryGetValue(item, out var view))
            {
                var content = (template is DataTemplateSelector selector ? selector.SelectTemplate(item, owner) : template)?.CreateContent();
                view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.Parent = owner;
                if (item != null)
                {
                    views[item] = view;
                }
            }

            return view;
        }

        /// <summary>
        /// The texts of the labels in the view.
        /// </summary>
        private List<string> Texts(View view)
        {
            var saved = this.targets;
            var summary = new List<string>();
            this.targets = new List<Target>();
            this.Walk(view, 0, summary);
            this.targets = saved;
            return summary;
        }

        private void Row(int depth, View view, Action tap)
        {
            var summary = new List<string>();
            var target = this.Add(depth, string.Empty, tap);
            this.Walk(view, depth + 1, summary);

            target.Text = "row: " + string.Join(" · ", summary.Where(part => !string.IsNullOrWhiteSpace(part)));
        }

        /// <summary>
        /// A finger's tap on a cell of the grid: down and up at the cell's centre on the table its
        /// renderer shows.
        /// </summary>
        private static void TapCell(GridView grid, int row, int column)
        {
            var table = ((GridViewRenderer)Platform.GetRenderer(grid)).Control;
            var centre = table.GetRectFor(new IndexPath(row, column)).Center;
            var time = Java.Lang.JavaSystem.CurrentTimeMillis();
            // Down and up carry the same timestamp and point, so the touch lasts no time at all,
            // unlike a finger's tap.
            table.DispatchTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Down, (float)centre.X, (float)centre.Y));
            table.DispatchTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Up, (float)centre.X, (float)centre.Y));
        }

        /// <summary>
        /// The series that the page's renderer handed to its chart: per series, the label and the
        /// value text of each entry.
        /// </summary>
        private void Chart(Page page)
        {
            if (!(Platform.GetRenderer(page)?.View is ViewGroup view) || view.ChildCount == 0 || !(view.GetChildAt(0) is Chart chart) || chart.Data == null)
            {
                return;
            }

            var axis = (chart as BarLineChartBase)?.XAxis;
            foreach (BaseDataSet set in chart.Data.DataSets)
            {
                var entries = (set as BarDataSet)?.Values.Cast<ChartEntry>() ?? (set as LineDataSet)?.Values ?? (set as PieDataSet)?.Values.Cast<ChartEntry>() ?? Enumerable.Empty<ChartEntry>();
                var texts = entries.Select((entry, i) => ((entry as PieEntry)?.Label ?? axis?.ValueFormatter?.GetFormattedValue(i, axis)) + " " + (set.ValueFormatter?.GetFormattedValue(entry.Y, entry, i, null) ?? entry.Y.ToString()));
                this.Add(0, $"chart series {set.Label}: " + string.Join(" | ", texts));
            }
        }

        /// <summary>
        /// What a tap on the view does: its tap gestures, if it has any.
        /// </summary>
        private static Action Tapper(View view)
        {
            var gestures = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            // Each tap recognizer fires on one tap command, whatever number of taps it requires,
            // so a double-tap gesture answers a single tap here, unlike on a phone.
            return gestures.Count == 0 ? null : (Action)(() => gestures.ForEach(gesture => gesture.SendTapped(view)));
        }

        private Target Add(int depth, string text, Action tap = null, Action<string> type = null, Action<string> pick = null, bool enabled = true)
        {
            var target = new Target { Depth = depth, Text = enabled ? text : text + " (disabled)", Tap = enabled ? tap : null, Type = enabled ? type : null, Pick = enabled ? pick : null };
            this.targets.Add(target);
            return target;
        }
    }
}
