/*
 * Each Fact gets a new test-class instance, so each test gets its own started server and its own
 * client list. The constructor starts the server and registers a temp-folder filesystem handler in
 * Splat's global locator. Client runs VelreBex.Init, points the user at the server's Url and
 * records the RemoteServer. LoggedIn adds a password login on top of Client. Dispose stops every
 * recorded client's connection checks before disposing the server. Most tests call
 * IServer.FetchRequest or the library's resources and compare the results with backend.Data, the
 * data the server answers from.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Splat;
using Stubs.Server;
using VelreBex.Cache.Filesystem;
using VelreBex.Exception.Session;
using VelreBex.Helper;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Request.Report;
using VelreBex.Resource;
using VelreBex.Server;
using VelreBex.Server.ConnectionHandler;
using VelreBex.Server.Session;
using VelreBex.Server.SessionHandler;
using VelreBex.Server.User;
using VelreBex.UnifiedView.DatabaseServer;
using VelreBex.UnifiedView.Model;
using VelreBex.UnifiedView.Request;
using Xunit;
using ItemStoredView = VelreBex.Model.Item.StoredView;
using View = VelreBex.UnifiedView.UnifiedView;

namespace Tests.Core.Server
{
    /// <summary>
    /// The library's jobs, each run end to end against the replacement server started on a free
    /// port, with the services VelreBex.Init registers.
    /// </summary>
    public class ReplacementServerTests : IDisposable
    {
        /// <summary>
        /// A new server object per test instance, so changes one test makes to items or views are
        /// made on its own server object.
        /// </summary>
        private readonly ReplacementServer backend = new ReplacementServer();

        /// <summary>
        /// Every RemoteServer that Client creates, kept so Dispose can reach their connection
        /// handlers.
        /// </summary>
        private readonly System.Collections.Generic.List<RemoteServer> clients = new System.Collections.Generic.List<RemoteServer>();

        public ReplacementServerTests()
        {
            // Started before any test body runs, so Client can point users at backend.Url.
            this.backend.Start();
            // Splat's locator is global, so this registration is seen by every service resolved
            // afterwards. The handler puts downloads and per-user databases in the system temp
            // folder.
            Locator.CurrentMutable.RegisterConstant<IFilesystemHandler>(new TempFiles());
        }

        public void Dispose()
        {
            // The test's connection checks stop with it, so none reaches the next test's services.
            this.clients.ForEach(client => client.ConnectionHandler.Stop());
            // The server goes last, after every client's checks have stopped.
            this.backend.Dispose();
        }

        [Fact]
        public async Task ChecksReachabilityAndCredentialsThenLogsInAndOut()
        {
            // The same user object is corrected in place further down, so one RemoteServer sees
            // both passwords.
            var server = this.Client(new ZalvonixUser { Username = "anna", Password = "wrong" });

            // Reachability is checked without credentials, so it passes with the wrong password.
            Assert.True(await server.Reachablility());
            // A wrong password comes back as false here, while Login below reports it by throwing
            // a LoginException whose Reason names the cause.
            Assert.False(await server.SessionHandler.TestCredentials(server.User));
            var failure = await Assert.ThrowsAsync<LoginException>(() => server.Login());
            Assert.Equal(LoginException.ErrorReason.WrongCredentials, failure.Reason);

            ((ZalvonixUser)server.User).Password = "anna-secret";
            Assert.True(await server.SessionHandler.TestCredentials(server.User));
            await server.Login();
            // The root id the session carries must be the one the server's data declares.
            Assert.Equal(this.backend.Data.RootId, Assert.IsType<OnlineSession>(server.SessionHandler.Session).RootId);
            // The server reports 2021.1, so the v2 probe runs and finds the v2 endpoint.
            Assert.Equal(BackEndVersion.V2, server.BackEndVersion);

            await server.Logout();
            // After logout the handler holds an UnauthorizedSession object rather than no session.
            Assert.IsType<UnauthorizedSession>(server.SessionHandler.Session);
        }

        [Fact]
        public async Task LogsInAgainWhenTheServerDroppedTheSession()
        {
            var server = await this.LoggedIn();
            var token = ((OnlineSession)server.SessionHandler.Session).Token;

            // The server forgets every token. The fetch below can only succeed if the library logs
            // in again, and the differing token proves it did.
            this.backend.DropSessions();
            var rights = await ((IServer)server).FetchRequest(new UserRightsRequest(), true);

            Assert.True(rights.Write);
            Assert.NotEqual(token, ((OnlineSession)server.SessionHandler.Session).Token);
        }

        [Fact]
        public async Task SamlUserSignsInThroughTheIdentityProviderPage()
        {
            var server = this.Client(new SamlUser());
            // The SAML user has no password; its login asks the ISamlService in the locator for a
            // response, here a reader bound to this client.
            Locator.CurrentMutable.RegisterConstant<ISamlService>(new IdentityProviderPage(server));

            await server.Login();
            var logout = await ((IServer)server).FetchRequest(new RequestSamlLogoutUrl(), true);

            Assert.IsType<OnlineSession>(server.SessionHandler.Session);
            // The logout URL points at the SAML port, with the user's e-mail in the query and its
            // @ encoded as %40.
            Assert.Equal(new Uri($"http://127.0.0.1:{this.backend.SamlPort}/idp/logout?user=carla%40example.org"), new Uri(logout.LogoutUrl));
        }

        [Fact]
        public async Task LoadsThemeRightsTheItemTreeAndOneItem()
        {
            // ben is a user without write rights, as the rights assertion below shows.
            var server = await this.LoggedIn("ben", "ben-secret");

            var theme = await ((IServer)server).FetchRequest(new ThemeRequest(server.User.Identifier), true);
            var rights = await server.UserRightsResource.Fetch();
            var root = await server.ItemResource.Fetch();
            var item = await ((IServer)server).FetchRequest(new RetrieveItem { ItemId = "g1-h1-n3", RootId = root.ItemId }, true);

            // The theme's primary colour must come through unchanged from the server's theme data.
            Assert.Equal((string)this.backend.Data.Theme["Colors"]["PrimaryColor"], theme.Colors["PrimaryColor"]);
            Assert.False(rights.Write);
            // The tree in the data's order; ben sees the global stored view only, after the items.
            var expected = new[] { root.ItemId }.Concat(this.backend.Data.AllItems(this.backend.Data.Items).Select(i => "g1-h1-" + i.Node)).Append("5e7d9c1b3a2f4e6d8c0b1a2f3e4d5c6b");
            // The expected ids are the root first, then every item in the data as flattened by
            // AllItems, each prefixed with "g1-h1-" (node n3 gives g1-h1-n3), then the stored
            // view's id.
            Assert.Equal(expected, root.AllElements.Select(e => e.ItemId));
            // A nested item's parent is the id of the group it sits in.
            Assert.Equal("g1-h1-n4", root.AllElements.Single(e => e.Name == "Annual Report").ParentGroupId);
            var adhoc = Assert.IsType<AdhocReport>(item);
            Assert.Equal(("Revenue by Region", "g1-h1-n1"), (adhoc.Name, adhoc.ParentGroupId));
            // ViewContent is base64 text; decoded and parsed into a View, it names its cube.
            Assert.Equal("Sales", new View(Base64Converter.FromBase64(adhoc.ViewContent)).Cube);
        }

        [Fact]
        public async Task RenamesFavouritesDuplicatesSavesAndDeletesItems()
        {
            var server = await this.LoggedIn();
            IServer api = server;
            var root = server.User.RootId;

            var report = (Report)await api.FetchRequest(new RetrieveItem { ItemId = "g1-h1-n2", RootId = root }, true);
            await api.FetchRequest(new RenameItem { Item = report, NewName = "Sales 2023" }, true);
            await api.FetchRequest(new SetFavorite { Item = report, Favorite = false }, true);
            // Fetched again so the rename and favourite flag are read back from the server, not
            // from the local object.
            var changed = (Report)await api.FetchRequest(new RetrieveItem { ItemId = "g1-h1-n2", RootId = root }, true);
            Assert.Equal(("Sales 2023", false), (changed.Name, changed.IsFavorite));

            // A duplicate, as the action menu makes it: no id, a new view guid, the source's group.
            var copy = (AdhocReport)await api.FetchRequest(new RetrieveItem { ItemId = "g1-h1-n3", RootId = root }, true);
            var view = new View(Base64Converter.FromBase64(copy.ViewContent));
            view.OverwriteGuid();
            copy.ItemId = string.Empty;
            copy.Name = "Revenue copy";
            // With ItemId empty the save creates an item, and its reply carries the new id.
            var created = await api.FetchRequest(new SaveItemRequest(copy, root) { UnifiedView = view }, true);
            view.Rows.ZeroSuppression = 1;
            copy.Name = "Revenue without empty rows";
            // copy still has an empty ItemId, yet the assertion below expects the first save's id
            // back, so this save updates that item instead of making another.
            var updated = await api.FetchRequest(new SaveItemRequest(copy, root) { UnifiedView = view }, true);

            var saved = (AdhocReport)await api.FetchRequest(new RetrieveItem { ItemId = created.ItemId, RootId = root }, true);
            Assert.Equal(created.ItemId, updated.ItemId);
            Assert.Equal(("Revenue without empty rows", "g1-h1-n1"), (saved.Name, saved.ParentGroupId));
            // The stored content must equal, once decoded, the XML of the view as last sent,
            // including the zero suppression change.
            Assert.Equal(view.ToXml(), Base64Converter.FromBase64(saved.ViewContent));

            await api.FetchRequest(new DeleteItem { Item = saved, RootId = root }, true);
            // A deleted item can no longer be retrieved: the server's error reaches the caller as
            // a RequestException with its message.
            var gone = await Assert.ThrowsAsync<RequestException>(() => api.FetchRequest(new RetrieveItem { ItemId = created.ItemId, RootId = root }, true));
            Assert.Equal("item not found", gone.Message);
        }

        [Fact]
        public async Task ListsDatabasesCubesDimensionsAndServerFilters()
        {
            var server = await this.LoggedIn();
            // Wraps the logged-in server for the database and filter lookups below.
            var olap = new DatabaseServer { Server = server };

            var databases = await ((IServer)server).FetchRequest(new RetrieveDatabases(), true);
            // GetResource returns a resource for the request; Fetch loads it.
            var cubes = await server.ResourceContainer.GetResource<CubeList>(new RetrieveCubes { Database = "Demo" }).Fetch();
            var stock = await server.ResourceContainer.GetResource<DimensionList>(new RetrieveCube { Database = "Demo", Cube = "Stock" }).Fetch();

            Assert.Equal(new[] { "Demo", "Finance" }, databases.Databases);
            Assert.Equal(new[] { "Sales", "Stock" }, cubes.Cubes.Select(c => c.Name));
            Assert.Equal(new[] { "Years", "Regions", "Products", "Measures" }, await olap.GetDimensions("Demo", "Sales"));
            // Dimension ids are the database's, so the Stock cube's first dimension has id 1.
            Assert.Equal(new[] { (1, "Regions", true), (2, "Products", false) }, stock.Dimensions.Select(d => (d.Id, d.Name, d.HasGeoInformation)));
            // A name no cube holds, as one differing in letter case, has no filters.
            var global = await olap.GetFilters("Demo", new[] { "Regions", "products", "Products" }, true);
            // The last argument switches between two filter sets; the same dimension, Regions,
            // yields a different list in each.
            var own = await olap.GetFilters("Demo", new[] { "Regions" }, false);
            Assert.Equal(new[] { "Europe only" }, global["Regions"]);
            Assert.Equal(new[] { "Bikes" }, global["Products"]);
            Assert.Equal(new[] { "Top markets" }, own["Regions"]);
        }

        [Fact]
        public async Task ExecutesAViewAndSumsConsolidatedElementsFromTheCells()
        {
            var server = await this.LoggedIn();
            var report = (AdhocReport)await ((IServer)server).FetchRequest(new RetrieveItem { ItemId = "g1-h1-n3", RootId = server.User.RootId }, true);

            // The view decoded from the report is executed as it is stored.
            var data = await ((IServer)server).FetchRequest(new ExecuteView { UnifiedView = new View(Base64Converter.FromBase64(report.ViewContent)) }, true);

            // Rows: World and its children, as its structural expands it; columns: every year;
            // headers: all products and revenue.
            Assert.Equal(new[] { "World", "Europe", "America" }, data.Rows[0].Select(e => e.Name));
            Assert.Equal(new[] { "All Years", "2022", "2023" }, data.Columns[0].Select(e => e.Name));
            Assert.Equal(new[] { "All Products", "Revenue" }, data.Headers.Select(h => h[0].Name));
            // World is expanded to show its children, while Europe stays collapsed.
            Assert.Equal((AxisDrillState.Expaned, AxisDrillState.Collapsed), (data.Rows[0][0].DrillState, data.Rows[0][1].DrillState));
            // Cells are keyed by strings joined with "|", starting with the year and ending with
            // the measure.
            var cells = this.backend.Data.Databases[0].Cubes[0].Cells;
            // Row 0 is World and column 1 is 2022, so the value must be the sum of every 2022
            // Revenue cell: cells of 10 and 5 would give 15.
            Assert.Equal(cells.Where(c => c.Key.StartsWith("2022|") && c.Key.EndsWith("|Revenue")).Sum(c => c.Value), data.Values[0][1]);
            // Row 1 is Europe and column 0 is All Years, so Europe must total the Revenue of
            // Germany and France over every year.
            Assert.Equal(cells.Where(c => (c.Key.Contains("|Germany|") || c.Key.Contains("|France|")) && c.Key.EndsWith("|Revenue")).Sum(c => c.Value), data.Values[1][0]);
        }

        [Fact]
        public async Task ListsOpensSavesAndDeletesStoredViews()
        {
            var server = await this.LoggedIn();
            IServer api = server;
            var root = server.User.RootId;
            // One request object is reused for every listing in this test.
            var listRequest = new RetrieveStoredViews { Database = "Demo", Cube = "Sales", User = "anna" };

            var list = await api.FetchRequest(listRequest, true);
            // The second listed view is opened by its guid.
            var stored = (ItemStoredView)await api.FetchRequest(new RetrieveStoredView { StoredViewId = list.StoredViews[1].Guid, RootId = root }, true);
            Assert.Equal(new[] { "Bikes in Europe", "Units by Year" }, list.StoredViews.Select(v => v.Name));
            // Both sides are compared as XML, so the content opened must match the view the list
            // carries.
            Assert.Equal(list.StoredViews[1].View.ToXml(), new View(stored.ViewContent).ToXml());

            // Saved as a copy under a new guid, then renamed: the save with the same guid updates it.
            var copy = new View(stored.ViewContent);
            copy.OverwriteGuid();
            stored.UpdateContent(copy.ToXml());
            stored.ItemId = copy.Guid;
            // The stored view now carries the copy's content and guid as its id, so the server
            // sees a view it has not stored before.
            await api.FetchRequest(new SaveStoredViewRequest(stored, root), true);
            stored.Rename("Units by Quarter");
            await api.FetchRequest(new SaveStoredViewRequest(stored, root), true);
            // The new view joins the list after the existing ones, under its new name.
            Assert.Equal(new[] { "Bikes in Europe", "Units by Year", "Units by Quarter" }, (await api.FetchRequest(listRequest, true)).StoredViews.Select(v => v.Name));

            await api.FetchRequest(new DeleteStoredView(copy.Guid, "Demo", "Sales", root), true);
            // After the delete, no listed view carries the copy's guid.
            Assert.DoesNotContain((await api.FetchRequest(listRequest, true)).StoredViews, v => v.Guid == copy.Guid);
        }

        [Fact]
        public async Task ResolvesAWebReportNodeThroughTheReportRpcs()
        {
            var server = await this.LoggedIn();
            IServer api = server;

            var node = await api.FetchRequest(new RPCReferenceNodeRequest("g1-h1-n2"), true);
            // The reference node is fetched first; the later requests take that same node object,
            // and its fields are read only after all of them have run.
            await api.FetchRequest(new RPCSetGroupRequest(node), true);
            await api.FetchRequest(new RPCSetHierarchyRequest(node), true);
            var path = await api.FetchRequest(new RPCNodePathRequest(node), true);

            Assert.Equal(("r2", "h3", "f7"), (node.Group, node.Hierarchy, node.NodeId));
            Assert.Equal("/Finance Reports/Monthly/Sales Overview.wss", path.Path);
        }

        [Fact]
        public async Task FetchesAPreviewImage()
        {
            var server = await this.LoggedIn();
            var root = await server.ItemResource.Fetch();
            // The first document in the tree, in the tree's order.
            var document = root.AllElements.OfType<Document>().First();

            var preview = await server.ResourceContainer.GetResource<PreviewImage>(new PreviewImageRequest { Item = document }).Fetch();

            // The bytes must equal the image the data names as the default preview for documents.
            Assert.Equal(this.backend.Data.Images[this.backend.Data.DefaultPreviews["document"]], await preview.ToBinary());
        }

        [Fact]
        public async Task ReadsFromTheCacheWhenTheServerIsGone()
        {
            var server = await this.LoggedIn();
            // Fetched while the server still answers, so the tree is available to the library once
            // it goes offline.
            await server.ItemResource.Fetch();

            // The server stops answering, and the connection check must then report Offline.
            this.backend.Answering = false;
            Assert.Equal(Connection.Offline, await server.ConnectionHandler.CheckConnection());
            var item = server.ResourceContainer.GetResource<Base>(new RetrieveItem { ItemId = "g1-h1-n5", RootId = server.User.RootId });
            // Reloading after the server is gone must still give the item's content, and the
            // session must switch to an OfflineSession.
            await item.Reload(true);

            Assert.IsType<OfflineSession>(server.SessionHandler.Session);
            Assert.Equal("Annual Report", item.ContentState.Content.Name);
        }

        /// <summary>
        /// A RemoteServer for the user on the replacement server, with fresh library services.
        /// </summary>
        private RemoteServer Client(IUser user)
        {
            // Runs the library's start for every client, so each one gets fresh services.
            VelreBex.VelreBex.Init();
            // Set before the RemoteServer is built from the user.
            user.Uri = this.backend.Url;
            this.clients.Add(new RemoteServer(user));
            return this.clients.Last();
        }

        /// <summary>
        /// Logs in and takes the root id from the session, as the app does.
        /// </summary>
        private async Task<RemoteServer> LoggedIn(string name = "anna", string password = "anna-secret")
        {
            var server = this.Client(new ZalvonixUser { Username = name, Password = password });
            await server.Login();
            // Later requests read the root id from server.User, which is why it is copied there
            // from the session.
            server.User.RootId = ((OnlineSession)server.SessionHandler.Session).RootId;
            return server;
        }

        /// <summary>
        /// Reads the SAMLResponse field from the identity provider's page, as the app's sign-in
        /// page does.
        /// </summary>
        private sealed class IdentityProviderPage : ISamlService
        {
            private readonly IRemoteServer server;

            public IdentityProviderPage(IRemoteServer server)
            {
                this.server = server;
            }

            public async Task<string> GetSamlResponse(ISamlUser user)
            {
                // Fetches the identity provider's page at the address the server gives for this
                // client.
                var page = await new HttpClient().GetStringAsync(await this.server.GetSamlAuthUrl());
                // Captures the value that follows SAMLResponse" value=" on the page; for
                // value="abc" it returns abc. When there is no match, Groups[1].Value is an empty
                // string.
                return Regex.Match(page, "SAMLResponse\" value=\"([^\"]*)").Groups[1].Value;
            }

            public Task DismissSamlViewModel()
            {
                // There is no view to dismiss here.
                return Task.CompletedTask;
            }
        }

        private sealed class TempFiles : IFilesystemHandler
        {
            public string GetDownloadPath(string filename) => Path.Combine(Path.GetTempPath(), filename);

            /// <summary>
            /// Each user's database file is named after the user's Identifier: identifier x gives
            /// x.db in the temp folder.
            /// </summary>
            public string GetDatabasePath(IUser user) => this.GetDownloadPath(user.Identifier + ".db");
        }
    }
}
