/*
 * Two tests run the Android activity through Phone and act on the ad hoc report list. They swap
 * the static Acr.UserDialogs responders for lambdas, so action sheets, prompts, confirmations and
 * alerts answer at once with no user. Each test sets the responders back to null in finally,
 * because they are static and would otherwise answer dialogs in later tests. Each step is checked
 * with phone.Until, which pumps the main-thread queue until the condition holds, because the view
 * model and the server change only as that queue runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ValsaNix.ViewModels.Items;
using Xunit;
using static Tests.Droid.BrowseJobsTests;
using static ValsaNix.ViewModels.AppShellViewModel;

namespace Tests.Droid
{
    public class ItemActionJobsTests
    {
        /// <summary>
        /// A user who may write picks the actions of an ad hoc report's "More" menu: favourite on (listed under the
        /// favourites) and off, duplicate, delete, and rename (an empty name is refused).
        /// </summary>
        [Fact]
        public void AWriterFavouritesRenamesDuplicatesAndDeletesAnAdhocReport()
        {
            using (var phone = new Phone())
            {
                // Gathers every alert message so the refused rename can be checked after the
                // prompt has been answered.
                var alerts = new List<string>();
                // The responders read these captured values; More sets them just before each long
                // press, so the next sheet and prompt answer as that step needs.
                string option = null, name = null;
                // Single throws when no option, or more than one, has the wanted text, so an
                // action missing from the menu fails the step instead of picking another one.
                UserDialogs.ActionSheetResponder = config => Task.FromResult(config.Options.Single(choice => choice.Text == option));
                // A null name answers with the prompt's own text, the name unchanged; string.Empty
                // is not null, so passing it submits an empty name.
                UserDialogs.PromptResponder = config => Task.FromResult(new PromptResult(true, name ?? config.Text));
                // Accepts any confirmation the actions ask for, such as one before a delete.
                UserDialogs.ConfirmResponder = config => Task.FromResult(true);
                // Returns a completed task so an alert never holds up the action that raised it.
                UserDialogs.AlertResponder = config => { alerts.Add(config.Message); return Task.CompletedTask; };
                try
                {
                    var shell = SignIn(phone, "anna", "anna-secret");
                    var adhoc = (ItemsViewModel)shell.AdhocItemsViewModel;
                    // Listed from the item resource's latest content, which the group page's Done has reloaded.
                    Assert.True(phone.Until(() => Names(adhoc) == "Sales, Profit by Month, Bikes in Europe, Units by Year"
                        && adhoc.Items.Any(wrapper => shell.Server.ItemResource.ContentState.Content.Elements.Contains(wrapper.BaseItem))));
                    // Each call sets the answers first and then long-presses the row, so the sheet
                    // that opens picks the chosen action.
                    void More(string item, string choice, string newName = null)
                    {
                        option = choice;
                        name = newName;
                        adhoc.Items.Single(wrapper => wrapper.Name == item).LongPressCommand.Execute(null);
                    }

                    More("Profit by Month", "Add to favorites");
                    Assert.True(phone.Until(() => phone.Server.Data.Items.Single(item => item.Name == "Profit by Month").IsFavorite));
                    adhoc.SelectedFilter = FilterItemsOptions.Favorites;
                    // Also waits until the item resource has finished loading, so the next step
                    // acts on a settled list and not on one being reloaded.
                    Assert.True(phone.Until(() => Names(adhoc) == "Profit by Month" && shell.Server.ItemResource.ContentState.State == VelreBex.Resource.State.Finished));
                    More("Profit by Month", "Remove from favorites");
                    // Under the favourites filter, removing the only favourite empties the list,
                    // so Names gives an empty string and the empty view shows.
                    Assert.True(phone.Until(() => adhoc.IsEmptyVisible && Names(adhoc) == string.Empty));
                    adhoc.SelectedFilter = FilterItemsOptions.AllItems;
                    Assert.True(phone.Until(() => Names(adhoc).Contains("Profit by Month")));

                    More("Profit by Month", "Duplicate");
                    // The copy is listed right after its source with the suffix " (1)"; the
                    // current names are the failure message.
                    Assert.True(phone.Until(() => Names(adhoc) == "Sales, Profit by Month, Profit by Month (1), Bikes in Europe, Units by Year"), Names(adhoc));
                    More("Profit by Month (1)", "Delete");
                    Assert.True(phone.Until(() => Names(adhoc) == "Sales, Profit by Month, Bikes in Europe, Units by Year"));
                    // Checks the server's data as well as the list, so a row merely hidden from
                    // the list would not pass.
                    Assert.DoesNotContain(phone.Server.Data.Items, item => item.Name == "Profit by Month (1)");

                    More("Profit by Month", "Rename", string.Empty);
                    // The empty name raises the alert, and the list keeps the old name.
                    Assert.True(phone.Until(() => alerts.Contains("The item could not be renamed.") && Names(adhoc).Contains("Profit by Month")));
                    More("Profit by Month", "Rename", "Profit per Month");
                    Assert.True(phone.Until(() => phone.Server.Data.Items.Any(item => item.Name == "Profit per Month")));
                    Assert.Contains("Profit per Month", Names(adhoc));
                }
                finally
                {
                    UserDialogs.ActionSheetResponder = null;
                    UserDialogs.PromptResponder = null;
                    UserDialogs.ConfirmResponder = null;
                    UserDialogs.AlertResponder = null;
                }
            }
        }

        /// <summary>
        /// A user who may not write is offered no actions by "More", and a list row has no context actions, also
        /// when a user who may write was signed in before.
        /// </summary>
        [Fact]
        public void AUserWithoutWriteRightsIsOfferedNoActions()
        {
            using (var phone = new Phone())
            {
                var asked = false;
                // Records that a sheet was opened and answers with its cancel option, so any sheet
                // that is wrongly offered closes without acting.
                UserDialogs.ActionSheetResponder = config => { asked = true; return Task.FromResult(config.Cancel); };
                try
                {
                    var writer = SignIn(phone, "anna", "anna-secret");
                    // Waits until the writer's rights have loaded, so the next account starts
                    // after write rights were in place.
                    Assert.True(phone.Until(() => writer.Server.UserRightsResource.ContentState.Content?.Write == true));
                    writer.MenuItems.Single(item => item.Text == "Logout").Command.Execute(null);
                    var adhoc = (ItemsViewModel)SignIn(phone, "ben", "ben-secret").AdhocItemsViewModel;
                    Assert.True(phone.Until(() => Names(adhoc).Contains("Profit by Month")));
                    var report = adhoc.Items.Single(wrapper => wrapper.Name == "Profit by Month");
                    report.LongPressCommand.Execute(null);
                    // The result is ignored because the sheet must not open; this gives it one
                    // second to do so before asked is checked.
                    phone.Until(() => asked, 1);
                    Assert.False(asked);
                    // The row's context actions must be empty as well.
                    Assert.Empty(report.ContextActions);
                }
                finally
                {
                    UserDialogs.ActionSheetResponder = null;
                }
            }
        }
    }
}
