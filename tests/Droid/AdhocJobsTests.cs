/*
 * xUnit tests that drive the Android app's ad hoc reports end to end, against the stub server held
 * in phone.Server, and check both the screens' view models and the server's stored data. Each test
 * creates a Phone, signs a user who may write in through SignIn, and reaches a report through Open
 * by selecting rows in the shown lists. The tests then read the grid through Rows, tap cells
 * through the renderer's table with Tap, and wait on every asynchronous result with phone.Until.
 * The constructor sets the UI culture, and tests may set the mode detector or the dialog
 * responders; Dispose puts all of these back so that no test leaks process-wide state into the
 * next.
 */
using System;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using Android.Views;
using MikePhil.Charting.Charts;
using MikePhil.Charting.Data;
using Splat;
using ValsaNix.Droid.CustomRenderers.Adhoc;
using ValsaNix.Models.AdHoc;
using ValsaNix.Navigation;
using ValsaNix.ViewModels;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.Adhoc;
using ValsaNix.ViewModels.Adhoc.Edit;
using ValsaNix.ViewModels.Adhoc.Edit.Cells;
using ValsaNix.ViewModels.Items;
using ValsaNix.ViewModels.Settings.Cells;
using ValsaNix.ViewModels.Settings.GroupHierarchy;
using ValsaNix.Views.AdHoc;
using ValsaNix.Views.AdHoc.Map;
using ValsaNix.Views.LandingPage;
using ValsaNix.Views.Report;
using VelreBex.Server;
using VelreBex.Server.User;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Tests.Droid
{
    /// <summary>
    /// The ad hoc jobs on the phone, signed in as anna (who may write) against the replacement server.
    /// </summary>
    public sealed class AdhocJobsTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so this holds the UI culture
        /// from before en-US is set; Dispose restores it.
        /// </summary>
        private readonly CultureInfo culture = CultureInfo.CurrentUICulture;

        /// <summary>
        /// The phone's locale, which the app takes over, decides the number texts.
        /// </summary>
        public AdhocJobsTests() => CultureInfo.CurrentUICulture = new CultureInfo("en-US");

        /// <summary>
        /// xUnit calls this after each test, so every static the tests change is reset here, even
        /// when the test failed.
        /// </summary>
        public void Dispose()
        {
            // The closed program's last answers arrive while it is still the current application.
            Android.OS.Looper.MainLooper.RunUntil(() => false, TimeSpan.FromSeconds(0.5));
            // Both cultures go back to the saved UI culture, not to separately saved values.
            CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture = this.culture;
            // Null makes threads created later use the system culture again instead of one left by
            // the app.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
            // Undoes the OnThePhone override set by the report-editing test.
            ModeDetector.OverrideModeDetector(new DefaultModeDetector());
            // The rename and delete test answers dialogs through these; without clearing them a
            // later test's dialogs would be answered by its lambdas.
            UserDialogs.ActionSheetResponder = null;
            UserDialogs.PromptResponder = null;
            UserDialogs.ConfirmResponder = null;
        }

        [Fact]
        public void AReportShowsItsGridWithFormatsStylesAndMicrochartsAndATapOnTheTableReachesTheGrid()
        {
            // Disposing the phone ends the app run, which is why Dispose first lets the main
            // looper drain.
            using (var phone = new Phone())
            {
                // Open only returns once the grid page has cells and is no longer loading, so Rows
                // can be read at once.
                var tab = Open(phone, "Profit by Month");
                // The profit column is expected in German currency format while the other columns
                // use K and M abbreviations, whatever the test's en-US culture.
                string Euro(double value) => value.ToString("C", new CultureInfo("de-DE"));
                // Row 0 is the header row with an empty corner cell, then Year, Q1 and the three
                // months.
                Assert.Equal(
                    new[]
                    {
                        "|Profit|Revenue|Costs", $"Year|{Euro(1250000)}|4,050K|-2.8M", $"Q1|{Euro(1250000)}|4,050K|-2.8M",
                        $"Jan|{Euro(400000)}|1,200K|-0.8M", $"Feb|{Euro(450000)}|1,350K|-0.9M", $"Mar|{Euro(400000)}|1,500K|-1.1M"
                    },
                    Rows(tab));
                // The command takes no parameter and switches microcharts on for the value cells.
                tab.ToogleMicrochart.Execute(null);
                // Cells built by a later answer keep the toggled microcharts.
                Assert.True(phone.Until(() => ((GridValueCellModel)tab.GridViewModel.Cells[3][3]).MicroChartVisible));
                // Row 3 is Jan and column 3 is Costs, counting the header row and header column as
                // 0.
                var janCosts = (GridValueCellModel)tab.GridViewModel.Cells[3][3];
                // Jan's Profit cell carries a background colour from the report's styles; the
                // Costs cell next to it keeps the default.
                Assert.Equal(Color.FromRgb(226, 239, 218), ((GridValueCellModel)tab.GridViewModel.Cells[3][1]).BackgroundColor);
                Assert.Equal(Color.Default, janCosts.BackgroundColor);
                // Jan's 0.8M costs over the 2.8M shown in the Year row give 0.285714, compared to
                // six decimals.
                Assert.Equal(800.0 / 2800, janCosts.MicroChartPercentage, 6);

                // The renderer's table holds a view per shown cell; a tap on "Year" drills down.
                Assert.True(phone.Until(() => Table(phone).ChildCount >= 6 * 4));
                // Row 1, column 0 is the Year header.
                Tap(phone, 1, 0);
                Assert.True(phone.Until(() => Rows(tab).Length == 3));
                // The months are collapsed away, so Q1 with its unchanged totals is the last of
                // three rows.
                Assert.Equal($"Q1|{Euro(1250000)}|4,050K|-2.8M", Rows(tab)[2]);
            }
        }

        [Fact]
        public void ExpandCollapseAndSwapShowTheValuesTheServerComputes()
        {
            // The Sales folder is opened first, then the report inside it.
            using (var phone = new Phone())
            {
                var tab = Open(phone, "Sales", "Revenue by Region");
                // The World row is the sum of its regions: 24,260 + 45,620 = 69,880.
                Assert.Equal(new[] { "|All Years|2022|2023", "World|69,880|31,120|38,760", "Europe|24,260|10,680|13,580", "America|45,620|20,440|25,180" }, Rows(tab));

                // Row 2, column 0 is Europe; expanding it inserts its countries right below it.
                Tap(phone, 2, 0);
                Assert.True(phone.Until(() => Rows(tab).Length == 6));
                // Germany and France add up to Europe: 9,230 + 15,030 = 24,260.
                Assert.Equal(new[] { "Germany|9,230|3,890|5,340", "France|15,030|6,790|8,240" }, Rows(tab).Skip(3).Take(2));

                // Tapping the expanded World header collapses everything below it, leaving the
                // header row and World.
                Tap(phone, 1, 0);
                Assert.True(phone.Until(() => Rows(tab).Length == 2));
                Assert.Equal("World|69,880|31,120|38,760", Rows(tab)[1]);

                // After the swap the years run down the rows and World is the only column; 31,120
                // + 38,760 = 69,880 again.
                tab.SwapAxises.Execute(null);
                Assert.True(phone.Until(() => Rows(tab).Length == 4));
                Assert.Equal(new[] { "|World", "All Years|69,880", "2022|31,120", "2023|38,760" }, Rows(tab));
            }
        }

        [Fact]
        public void TheChartPagesDrawTheViewsDataThroughTheirRenderers()
        {
            using (var phone = new Phone())
            {
                var tab = Open(phone, "Profit by Month");
                // The grid page sits in a TabbedPage whose children after the grid hold the bar,
                // line and pie charts and, at 4, the map.
                var tabs = (TabbedPage)phone.Shown.Parent;
                tabs.CurrentPage = tabs.Children[1];
                // Chart may return null until the renderer has drawn, so each step is
                // null-checked; three data sets mean one per value column.
                Assert.True(phone.Until(() => Chart(phone)?.Data?.DataSetCount == 3));
                var bar = (BarLineChartBase)Chart(phone);
                Assert.Equal(new[] { "Profit", "Revenue", "Costs" }, bar.Data.DataSets.Select(set => set.Label));
                // The Profit set has one entry per grid row: Year, Q1, Jan, Feb and Mar.
                Assert.Equal(new[] { 1250000f, 1250000f, 400000f, 450000f, 400000f }, ((BarDataSet)bar.Data.DataSets[0]).Values.Select(entry => entry.Y));
                // The x-axis formatter maps entry positions back to row names: 0 is Year and 2 is
                // Jan.
                Assert.Equal(new[] { "Year", "Jan" }, new[] { 0, 2 }.Select(x => bar.XAxis.ValueFormatter.GetFormattedValue(x, bar.XAxis)));

                tabs.CurrentPage = tabs.Children[2];
                // Set 2 is Costs, and its last entry is March's -1.1M.
                Assert.True(phone.Until(() => Chart(phone) is LineChart line && ((LineDataSet)line.Data?.DataSets[2])?.Values.Last().Y == -1100000f));

                tabs.CurrentPage = tabs.Children[3];
                Assert.True(phone.Until(() => Chart(phone)?.Data != null));
                var pie = (PieChart)Chart(phone);
                // The pie shows the months under Q1, with Q1 as its centre text.
                Assert.Equal("Q1", pie.CenterText);
                Assert.Equal(new[] { "Jan 400000", "Feb 450000", "Mar 400000" }, ((PieDataSet)pie.Data.DataSets[0]).Values.Select(entry => entry.Label + " " + entry.Y));
            }
        }

        [Fact]
        public void TheMapShowsThePinsOfTheRowsWithGeoInformation()
        {
            using (var phone = new Phone())
            {
                var tab = Open(phone, "Sales", "Revenue by Region");
                // The map is looked up by its x:Name on the page of tab 4.
                var map = ((Page)((TabbedPage)phone.Shown.Parent).Children[4]).FindByName<CustomMap>("Map");
                // World gets no pin; only Europe and America carry positions.
                Assert.True(phone.Until(() => map.Pins.Count == 2));
                Assert.Equal(new[] { "Europe 50.11 9.68", "America 45 -100" }, map.Pins.Select(pin => $"{pin.Label} {pin.Position.Latitude} {pin.Position.Longitude}"));

                // Expanding Europe replaces the pins with those of its countries, so the count
                // stays two while the labels change.
                Tap(phone, 2, 0);
                Assert.True(phone.Until(() => map.Pins.Count == 2 && map.Pins[0].Label == "Germany"));
                Assert.Equal("France", map.Pins[1].Label);
            }
        }

        [Fact]
        public void ANewReportFromDatabaseCubeTemplateAxesAndZeroSuppressionIsSavedWithAPrivateStoredView()
        {
            using (var phone = new Phone())
            {
                // The ad hoc list's add command opens an empty edit page.
                SignIn(phone).AddAdhocCommand.Execute(null);
                var edit = Shown<EditAdHocViewModel>(phone);
                // Section 1 holds the database at cell 0 and the cube at cell 1; each pick needs
                // the cell enabled first, which Pick waits for.
                Pick<DetailAdHocViewModel>(phone, edit, 1, 0, "Demo");
                Pick<DetailAdHocViewModel>(phone, edit, 1, 1, "Sales");
                // The axis cells only become enabled once a cube is chosen.
                Assert.True(phone.Until(() => ((AdhocAxisCellModel)edit.Sections[3].Cells[0]).IsEnable));
                // Choosing a stored view as template fills the axes, which the next line checks.
                Pick<StoredViewViewModel>(phone, edit, 2, 0, "Bikes in Europe");
                Assert.True(phone.Until(() => Information(edit, 3) == "Measures" && Information(edit, 4) == "Regions"));

                ((AdhocAxisCellModel)edit.Sections[3].Cells[0]).Tapped.Execute(null);
                // The column axis cell opens the dimension page for that axis.
                var column = Shown<DimensionSetViewModel>(phone);
                var years = column.Cells[0].OfType<CheckMarkCellModel>().First(cell => cell.Text == "Years");
                // The cell's command expects its subset ID as the parameter.
                years.Tapped.Execute(years.SubsetID);
                column.DoneCommand.Execute(null);
                Assert.True(phone.Until(() => Information(edit, 3) == "Years"));
                ((SwitchCellModel)edit.Sections[5].Cells[0]).IsOn = true;
                ((AccountEntryCellModel)edit.Sections[0].Cells[0]).Value = "Bikes by Year";

                ((AdhocLabelCellModel)edit.Sections[6].Cells[1]).Tapped.Execute(null);
                // Section 6 cell 1 opens the page that stores the current layout as a view.
                var storedView = Shown<EditStoredViewViewModel>(phone);
                ((AccountEntryCellModel)storedView.Sections[0].Cells[0]).Value = "Bikes by Year view";
                storedView.SaveCommand.Execute(null);
                // Saving returns to the edit page, and the server has received the view.
                Assert.True(phone.Until(() => phone.Shown.BindingContext == edit && phone.Server.Data.StoredViews.Any(view => view.Name == "Bikes by Year view")));
                // A view saved with the default visibility belongs to the signed-in user.
                Assert.Equal("anna", phone.Server.Data.StoredViews.Single(view => view.Name == "Bikes by Year view").User);

                // Save only becomes possible once the edit page has everything it needs.
                Assert.True(phone.Until(() => edit.SaveCommand.CanExecute(null)));
                edit.SaveCommand.Execute(null);
                Assert.True(phone.Until(() => phone.Shown is AdhocGridPage page && ((AdhocViewModel)page.BindingContext).Cells != null));
                // The saved report opens straight in its grid; only the 2023 column remains.
                Assert.Equal(new[] { "|2023", "Germany|39", "France|59" }, Rows((AdHocTabBarViewModel)phone.Shown.Parent.BindingContext));
                // The switch in section 5 is stored in the report's view XML.
                Assert.Contains("<zeroSuppression>1</zeroSuppression>", phone.Server.Data.Items.Single(item => item.Name == "Bikes by Year").View);
            }
        }

        [Fact]
        public void AnExistingReportIsEditedSavedAndStoredAsAGlobalView()
        {
            using (var phone = new Phone())
            {
                var tab = Open(phone, "Profit by Month");
                // Editing only becomes available once the report has loaded.
                Assert.True(phone.Until(() => tab.OpenEditAdHocPage.CanExecute(null)));
                tab.OpenEditAdHocPage.Execute(null);
                var edit = Shown<EditAdHocViewModel>(phone);
                // The edit page reads the report back: cube PnL, Accounts as columns and Months as
                // rows.
                Assert.True(phone.Until(() => Information(edit, 1, 1) == "PnL" && Information(edit, 3) == "Accounts" && Information(edit, 4) == "Months"));

                ((SwitchCellModel)edit.Sections[5].Cells[0]).IsOn = true;
                ((AdhocLabelCellModel)edit.Sections[6].Cells[1]).Tapped.Execute(null);
                var storedView = Shown<EditStoredViewViewModel>(phone);
                // The name is prefilled with the report's, which can be saved as it is.
                Assert.True(storedView.SaveCommand.CanExecute(null));
                ((AccountEntryCellModel)storedView.Sections[0].Cells[0]).Value = "Profit for all";
                ((PickerCellModel)storedView.Sections[0].Cells[2]).SelectedIndex = 1;
                storedView.SaveCommand.Execute(null);
                Assert.True(phone.Until(() => phone.Shown.BindingContext == edit && phone.Server.Data.StoredViews.Any(view => view.Name == "Profit for all")));
                Assert.Null(phone.Server.Data.StoredViews.Single(view => view.Name == "Profit for all").User);

                // In a test runner the edit page saves an edited report as a new one.
                ModeDetector.OverrideModeDetector(new OnThePhone());
                // Saving now overwrites the opened report instead of adding another.
                edit.SaveCommand.Execute(null);
                // The server's stored report takes the switched-on zero suppression.
                Assert.True(phone.Until(() => phone.Server.Data.Items.Single(item => item.Name == "Profit by Month").View.Contains("<zeroSuppression>1</zeroSuppression>")));
                // The open tab reloads from the changed report and shows only Profit and its Year
                // row.
                Assert.True(phone.Until(() => Rows(tab).SequenceEqual(new[] { "|Profit", $"Year|{1250000.0.ToString("C", new CultureInfo("de-DE"))}" })));
            }
        }

        [Fact]
        public void FiltersListTheElementsSortedAndTheGridShowsTheSelectionOrTheServerFilter()
        {
            using (var phone = new Phone())
            {
                var tab = Open(phone, "Sales", "Revenue by Region");
                // The filter page can only open once the report has loaded.
                Assert.True(phone.Until(() => tab.OpenFilterPage.CanExecute(null)));
                tab.OpenFilterPage.Execute(null);
                var sets = Shown<DimensionSetViewModel>(phone);
                // The page builds its cells again whenever the edited view's dimensions load, until all its details have.
                var edited = (EditViewModel)typeof(DimensionSetViewModel).GetField("editViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sets);
                // Three sections and every detail finished mean the cells will not be rebuilt
                // under the references taken next.
                Assert.True(phone.Until(() => sets.Cells?.Count == 3 && edited.Details.Values.All(detail => detail.State == ValsaNix.ViewModels.Adhoc.Edit.State.Finished)));
                // Section 1's first cell is the Regions dimension.
                var regions = (CheckMarkCellModel)sets.Cells[1][0];
                sets.NavigateToEditFilterPage(regions);
                var filter = Shown<EditFilterViewModel>(phone);
                Assert.True(phone.Until(() => filter.FilterCells.Count == 3));
                // A star marks a selected element; World starts selected and its regions follow in
                // name order.
                Assert.Equal(new[] { "World*", "America", "Europe" }, filter.FilterCells.Select(cell => cell.Name + (cell.IsSelected ? "*" : string.Empty)));

                // Tapping Europe lists its countries, also sorted, right after it.
                filter.CellTap(filter.FilterCells[2]);
                Assert.True(phone.Until(() => filter.FilterCells.Count == 5));
                Assert.Equal(new[] { "Europe*", "France", "Germany" }, filter.FilterCells.Skip(2).Select(cell => cell.Name + (cell.IsSelected ? "*" : string.Empty)));
                // America is selected, then World is deselected, leaving Europe and America
                // selected.
                filter.CellTap(filter.FilterCells[1]);
                filter.CellTap(filter.FilterCells[0]);
                // Back closes the filter page, which hands the selection to the dimension page.
                phone.Activity.OnBackPressed();
                Assert.True(phone.Until(() => regions.FilterCount == "2 filters"));
                sets.DoneCommand.Execute(null);
                // Done applies the filter; the grid keeps only the two selected regions and the
                // All Years column.
                Assert.True(phone.Until(() => Rows(tab).Length == 3));
                Assert.Equal(new[] { "|All Years", "Europe|24,260", "America|45,620" }, Rows(tab));

                // The stored view's rows come from the server filter "Europe only".
                phone.Activity.OnBackPressed();
                // Two backs leave the grid and the Sales folder, so Open finds the signed-in list
                // and skips SignIn.
                phone.Activity.OnBackPressed();
                tab = Open(phone, "Bikes in Europe");
                Assert.Equal(new[] { "|Units|Revenue", "Germany|18|4,500", "France|28|7,000" }, Rows(tab));
            }
        }

        [Fact]
        public void StoredViewsAreRenamedAndDeletedFromTheirRows()
        {
            using (var phone = new Phone())
            {
                var items = SignIn(phone);
                // The view is followed by its guid because the rename changes its name.
                var guid = phone.Server.Data.StoredViews.Single(view => view.Name == "Units by Year").Guid;
                // Each dialog is answered at once: the prompt with the new name and the
                // confirmation with yes.
                UserDialogs.PromptResponder = config => System.Threading.Tasks.Task.FromResult(new PromptResult(true, "Units per Year"));
                UserDialogs.ConfirmResponder = config => System.Threading.Tasks.Task.FromResult(true);
                foreach (var action in new[] { "Rename", "Delete" })
                {
                    // The foreach variable is fresh in each pass, so each responder picks its own
                    // pass's action from the sheet.
                    UserDialogs.ActionSheetResponder = config => System.Threading.Tasks.Task.FromResult(config.Options.Single(option => option.Text == action));
                    // The list reloads after the rename, so the row is waited for again before the
                    // second long press.
                    Assert.True(phone.Until(() => items.Items?.Any(item => item.Id == guid) == true));
                    items.Items.Single(item => item.Id == guid).LongPressCommand.Execute(null);
                    // The server's list is read while it removes the view.
                    Assert.True(phone.Until(() => action == "Rename"
                        ? phone.Server.Data.StoredViews.Any(view => view.Name == "Units per Year" && view.View.Contains("<name>Units per Year</name>"))
                        : phone.Server.Data.StoredViews.All(view => view?.Guid != guid)));
                }

                // After the delete the list drops the row as well.
                Assert.True(phone.Until(() => items.Items.All(item => item.Id != guid)));
            }
        }

        [Fact]
        public void GoingToSleepSavesTheOpenViewsChanges()
        {
            using (var phone = new Phone())
            {
                var tab = Open(phone, "Profit by Month");
                // Tapping the Year header collapses the months, a structural change held only on
                // the phone so far.
                Tap(phone, 1, 0);
                Assert.True(phone.Until(() => Rows(tab).Length == 3));
                // Before the pause the server's copy holds no structural state.
                Assert.DoesNotContain("<structural>", phone.Server.Data.Items.Single(item => item.Name == "Profit by Month").View);

                // Only a user who may write saves.
                Assert.True(phone.Until(() => tab.Server.UserRightsResource.ContentState.Content?.Write == true));
                // Pausing the activity is what going to sleep looks like to the app.
                phone.Activity.PerformPause();
                Assert.True(phone.Until(() => phone.Server.Data.Items.Single(item => item.Name == "Profit by Month").View.Contains("<structural>1;0;False;;;;;0;1;True</structural>")));
            }
        }

        /// <summary>
        /// Signs anna in as the landing page signs in the demo user (the server logged in, the shell
        /// shown, then given the server), takes the first report group and shows the ad hoc list.
        /// </summary>
        private static ItemsViewModel SignIn(Phone phone)
        {
            // Sign-in starts from the landing page, so the app must have finished starting.
            Assert.True(phone.Until(() => phone.Shown is LandingPageView));
            // A fresh identifier per call means the user is not matched to any stored account.
            var server = new RemoteServer(new ZalvonixUser { Username = "anna", Password = "anna-secret", Uri = phone.Server.Url, Identifier = Guid.NewGuid() });
            var login = server.Login();
            Assert.True(phone.Until(() => login.IsCompleted));
            var shell = new AppShellViewModel();
            // The shell is shown before it gets the server, as the landing page does it.
            var shown = Locator.Current.GetService<INavigationService>().NavigateTo(shell);
            Assert.True(phone.Until(() => shown.IsCompleted));
            // Setting the server starts loading, which brings up the report group page.
            shell.Server = server;
            Shown<GroupHierarchyViewModel>(phone).Done.Execute(null);

            // The default report opens at the first load of the reports seen without a modal page
            // over them; a refresh shows them again when the first load came while it was open.
            bool Loaded() => Application.Current.MainPage.Navigation.ModalStack.Count == 0 && server.ItemResource.ContentState.State == VelreBex.Resource.State.Finished;
            // && binds tighter than ||: either the reports are loaded and listed with no modal
            // page, or the default report has opened.
            Assert.True(phone.Until(() => Loaded() && phone.Shown.BindingContext is ItemsViewModel || phone.Shown is ReportWebViewPage));
            (phone.Shown.BindingContext as ItemsViewModel)?.RefreshCommand.Execute(null);
            // Not when it opened over the group page, which closed it.
            if (phone.Until(() => phone.Shown is ReportWebViewPage && Loaded(), 5))
            {
                // Back closes the default report and returns to the list.
                phone.Activity.OnBackPressed();
            }

            // The shell's second item is the ad hoc list, whose view model has the add command.
            var tabs = (Shell)Application.Current.MainPage;
            tabs.CurrentItem = tabs.Items[1];
            Assert.True(phone.Until(() => (phone.Shown.BindingContext as ItemsViewModel)?.AddAdhocCommand != null));
            return (ItemsViewModel)phone.Shown.BindingContext;
        }

        /// <summary>
        /// Signs in unless signed in already, then taps the rows of the path in the ad hoc list.
        /// </summary>
        internal static AdHocTabBarViewModel Open(Phone phone, params string[] path)
        {
            // A test that already reached the ad hoc list keeps its session.
            if (!(phone.Shown.BindingContext is ItemsViewModel))
            {
                SignIn(phone);
            }

            foreach (var name in path)
            {
                ItemsViewModel items = null;
                // The lambda stores the view model it saw, so the selection below uses the list
                // that actually held the name.
                Assert.True(phone.Until(() => (items = phone.Shown.BindingContext as ItemsViewModel)?.Items?.Any(item => item.Name == name) == true));
                // Selecting a row opens it: a folder shows its list for the next name, a report
                // its grid.
                items.SelectedItem = items.Items.First(item => item.Name == name);
            }

            // The grid page must have cells and have stopped loading before the tab is handed
            // back.
            Assert.True(phone.Until(() => phone.Shown is AdhocGridPage page && ((AdhocViewModel)page.BindingContext).Cells != null && !((AdhocViewModel)page.BindingContext).ShowLoading));
            // The grid page's parent is the tab bar, whose view model holds the grid, charts and
            // commands.
            return (AdHocTabBarViewModel)phone.Shown.Parent.BindingContext;
        }

        private static T Shown<T>(Phone phone)
            where T : class
        {
            // Until a page of the type is shown, phone.Shown may be null or another page, hence
            // the null-conditional check.
            Assert.True(phone.Until(() => phone.Shown?.BindingContext is T));
            return (T)phone.Shown.BindingContext;
        }

        /// <summary>
        /// Taps the edit page's cell, then the named entry on the page it opens.
        /// </summary>
        private static void Pick<T>(Phone phone, EditAdHocViewModel edit, int section, int cell, string name)
            where T : class
        {
            // The cell is tapped only once enabled, as a user could only tap it then.
            Assert.True(phone.Until(() => ((AdhocInformationCellModel)edit.Sections[section].Cells[cell]).IsEnable));
            ((AdhocInformationCellModel)edit.Sections[section].Cells[cell]).Tapped.Execute(null);
            var page = Shown<T>(phone);
            // The picked page types share no known type with Sections, so the property is read by
            // reflection.
            var sections = (System.Collections.Generic.IList<ITableSectionModel>)page.GetType().GetProperty("Sections").GetValue(page);
            var entry = sections.SelectMany(s => s.Cells).OfType<CheckMarkCellModel>().Single(c => c.Text == name);
            // The cell's command takes the cell itself as its parameter.
            entry.Tapped.Execute(entry);
            // Picking closes the page and shows the edit page again.
            Assert.True(phone.Until(() => phone.Shown.BindingContext == edit));
        }

        private static string Information(EditAdHocViewModel edit, int section, int cell = 0)
        {
            // Information cells are tried first, then axis cells; a cell of neither type throws on
            // the cast.
            return (edit.Sections[section].Cells[cell] as AdhocInformationCellModel)?.Information ?? ((AdhocAxisCellModel)edit.Sections[section].Cells[cell]).Information;
        }

        /// <summary>
        /// The grid as it reads: per row, the cells' texts joined by '|'.
        /// </summary>
        private static string[] Rows(AdHocTabBarViewModel tab)
        {
            // Header cells give their element's name and value cells their value; string.Join
            // writes null as empty, so the corner cell shows as nothing before the first '|'.
            return tab.GridViewModel.Cells.Select(row => string.Join("|", row.Select(cell => (cell as GridHeaderCellModel)?.Element.Name ?? (cell as GridValueCellModel)?.Value))).ToArray();
        }

        private static ValsaNix.Droid.CustomRenderers.Adhoc.View.TableFixHeaders Table(Phone phone)
        {
            // The table view is the native control behind the page's GridView named GridView.
            return ((GridViewRenderer)Platform.GetRenderer(((Page)phone.Shown).FindByName<GridView>("GridView"))).Control;
        }

        /// <summary>
        /// A finger's tap on the grid cell: down and up at its centre on the renderer's table.
        /// </summary>
        private static void Tap(Phone phone, int row, int column)
        {
            // The grid is looked up on the currently shown page, so the grid page must be shown.
            var grid = ((Page)phone.Shown).FindByName<GridView>("GridView");
            // The rectangle is only valid once the grid shows the view model's current cells and
            // the table has laid them out.
            Assert.True(phone.Until(() => grid.Source == ((AdhocViewModel)grid.BindingContext).Cells && !Table(phone).NeedsRelayout && Table(phone).ChildCount > 0));
            // IndexPath takes the row first, then the column.
            var centre = Table(phone).GetRectFor(new IndexPath(row, column)).Center;
            foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
            {
                // Both events use time 0, so down and up arrive as an instant tap at the same
                // point.
                Table(phone).DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, (float)centre.X, (float)centre.Y));
            }
        }

        /// <summary>
        /// The program runs as on a phone, not as in a test runner.
        /// </summary>
        private sealed class OnThePhone : IModeDetector
        {
            /// <summary>
            /// False tells the app it is not running under a test runner.
            /// </summary>
            public bool? InUnitTestRunner() => false;
        }

        private static Chart Chart(Phone phone)
        {
            // The chart is the first child of the shown page's native view; any missing step gives
            // null.
            return (Platform.GetRenderer(phone.Shown)?.View as ViewGroup)?.GetChildAt(0) as Chart;
        }
    }
}
