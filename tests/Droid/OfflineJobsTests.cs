using System.Linq;
using ValsaNix.ViewModels.Document;
using ValsaNix.ViewModels.Items;
using Xunit;
using static Tests.Droid.BrowseJobsTests;

namespace Tests.Droid
{
    public class OfflineJobsTests
    {
        /// <summary>
        /// With offline mode on, a server that stops answering puts the app offline: reports and ad hoc reports are
        /// unavailable and the documents tab lists the documents kept offline; when it answers again, online returns.
        /// </summary>
        [Fact]
        public void AServerThatStopsAnsweringLeavesTheDocumentsKeptOffline()
        {
            using (var phone = new Phone())
            {
                var shell = SignIn(phone, "anna", "anna-secret");
                var documents = (ItemsViewModel)shell.DocumentsItemsViewModel;
                Assert.True(phone.Until(() => Names(documents) == "Documents"));
                var found = documents.SearchModel.Query("Release Notes");
                Assert.True(phone.Until(() => found.IsCompleted));
                documents.SearchModel.Select(found.Result.Single());
                Assert.True(phone.Until(() => (phone.Shown.BindingContext as DocumentViewModel)?.Document.Name == "Release Notes"));
                phone.Activity.OnBackPressed();

                shell.AccountSetting.OfflineMode = true;
                phone.Server.Answering = false;
                // What the connection handler's timer does every minute.
                _ = shell.Server.ConnectionHandler.CheckConnection();
                Assert.True(phone.Until(() => documents.IsOffline && !((ItemsViewModel)shell.ReportItemsViewModel).IsPageAvailable && Names(documents) == "Documents"));
                documents.SelectedItem = documents.Items[0];
                Assert.True(phone.Until(() => phone.Shown.BindingContext is ItemsViewModel folder && folder != documents && Names(folder) == "Release Notes"));
                phone.Activity.OnBackPressed();

                phone.Server.Answering = true;
                _ = shell.Server.ConnectionHandler.CheckConnection();
                Assert.True(phone.Until(() => !documents.IsOffline && ((ItemsViewModel)shell.ReportItemsViewModel).IsPageAvailable));
            }
        }
    }
}
