/*
 * Tests that a JSON item list becomes typed items chosen by each element's ItemType, that a remote
 * server loads that list through a fake HTTP backend whose first session is refused and leaves it
 * in its cache, and that cache updates insert, replace and remove items by their parent group.
 * ListJson is the shared fixture for all three tests. LoggedInServer must have logged in once
 * before the list is fetched, because that first login receives the refused session.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Splat;
using VelreBex.Cache.Filesystem;
using VelreBex.Cache.Server;
using VelreBex.Model;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Resource;
using VelreBex.Server;
using VelreBex.Server.ConnectionHandler;
using VelreBex.Server.SessionHandler;
using VelreBex.Server.User;
using Xunit;

namespace Tests.Core
{
    public class ItemTreeTests
    {
        /// <summary>
        /// Root id used as the list request's root, the login response's RootId and the parent of
        /// the item created in the cache test.
        /// </summary>
        private const string Root = "G-H-root";

        /// <summary>
        /// Root group with a sub group (ad-hoc report and document), a report with a timestamp and
        /// a frameset; the stored view sits in StoredViews, outside Elements.
        /// </summary>
        private const string ListJson = @"{""ItemType"":""group"",""Elements"":[
            {""ItemType"":""group"",""ItemId"":""G-H-sub"",""Name"":""Sub"",""Elements"":[
                {""ItemType"":""adhocreport"",""ItemId"":""G-H-a1"",""ParentGroupId"":""G-H-sub"",""Name"":""A1"",""ViewContent"":""PHYvPg==""},
                {""ItemType"":""document"",""ItemId"":""G-H-d1"",""ParentGroupId"":""G-H-sub"",""MimeType"":""application/pdf"",""Url"":""/files/d1.pdf""}]},
            {""ItemType"":""report"",""ItemId"":""G-H-r1"",""Url"":""http://127.0.0.1/report?x=1"",""Tags"":[""phone""],""Timestamp"":1600000000},
            {""ItemType"":""frameset"",""ItemId"":""G-H-f1""}],
          ""StoredViews"":[{""ItemType"":""storedviews"",""ItemId"":""guid-1"",""Database"":""Demo"",""Cube"":""Sales"",""ViewContent"":""<view/>""}]}";

        /// <summary>
        /// The same request object both saves the tree to the cache and reads it back.
        /// </summary>
        private static readonly RetrieveList List = new RetrieveList { Root = Root, Types = new[] { "reports", "adhocreports", "documents", "storedViews" } };

        [Fact]
        public void ReadsTheItemListByItemType()
        {
            var root = JsonConvert.DeserializeObject<Group>(ListJson);

            // Elements holds only direct children, so the sub group's two items are absent here.
            Assert.Equal(new[] { "G-H-sub", "G-H-r1", "G-H-f1" }, root.Elements.Select(e => e.ItemId));
            // AllElements also reaches items nested inside sub groups.
            Assert.IsType<AdhocReport>(root.AllElements.Single(e => e.ItemId == "G-H-a1"));
            Assert.Equal("application/pdf", root.AllElements.OfType<Document>().Single().MimeType);
            // A frameset is read as a Report whose ItemType is Frameset.
            Assert.Equal(ItemType.Frameset, Assert.IsType<Report>(root.Elements[2]).ItemType);
            Assert.Equal("Sales", root.StoredViews.Single().Cube);
            // The group itself comes first, then every item below it.
            Assert.Equal(new[] { null, "G-H-sub", "G-H-a1", "G-H-d1", "G-H-r1", "G-H-f1" }, root.AllElements.Select(e => e.ItemId));
            // Even when the target type is the base type, the ItemType value picks StoredView.
            Assert.IsType<StoredView>(JsonConvert.DeserializeObject<Base>(@"{""ItemType"":""storedviews"",""ItemId"":""guid-2""}"));

            // Replacing "frameset" with "dataset" gives an unknown ItemType, which throws and
            // carries the offending type string.
            var unknown = Assert.Throws<UnsupportedTypeException>(() => JsonConvert.DeserializeObject<Group>(ListJson.Replace(@"""frameset""", @"""dataset""")));
            Assert.Equal("dataset", unknown.Type);
        }

        [Fact]
        public async Task RemoteServerLoadsTheTreeThroughAnExpiredSessionAndCachesIt()
        {
            var (server, cache) = await LoggedInServer();

            // The first session is refused; the request succeeds after a new login.
            var root = await ((IServer)server).FetchRequest(List);

            // The plain deserialized root has a null ItemId, as the earlier test shows, so the
            // server's load is what sets it to Root.
            Assert.Equal(Root, root.ItemId);
            // Stored views join the elements; items with a server timestamp keep it.
            Assert.IsType<StoredView>(root.Elements.Last());
            // Elements[1] is the report, whose Timestamp of 1600000000, read as Unix seconds,
            // yields the DateTime asserted here.
            Assert.Equal(new DateTime(2020, 9, 13, 12, 26, 40), root.Elements[1].StoredTimestamp);
            // The cache answers the same request on its own, without the backend.
            var cached = await ((IServer)cache).FetchRequest(List);
            Assert.Equal(root.AllElements.Select(e => e.ItemId), cached.AllElements.Select(e => e.ItemId));
        }

        [Fact]
        public async Task CacheUpdatesInsertReplaceAndRemoveByParentGroupId()
        {
            // The tree as a remote load leaves it in the cache: stored views among the elements.
            var cache = CacheFactory.InMemory();
            // A plain deserialized tree keeps stored views apart; appending them to the elements
            // gives it the shape a remote load caches.
            var tree = JsonConvert.DeserializeObject<Group>(ListJson);
            tree.AddElements(tree.StoredViews);
            await cache.SaveResponse(List, tree);

            // A new ad-hoc report is saved at the root, under the id the server gave it.
            var created = new AdhocReport { Name = "New", ParentGroupId = Root };
            // The created report has no ItemId until the SavedItem reply supplies G-H-new.
            await new SaveItemRequest(created, Root).SaveConvertedToCache(new SavedItem { ItemId = "G-H-new", TimeStamp = 1700000000 }, cache);

            // A fetched item replaces its old copy in place, another one is appended to its group.
            var renamed = await ((IServer)cache).FetchRequest(new RetrieveItem { ItemId = "G-H-a1", RootId = Root });
            renamed.Name = "Renamed";
            // No ItemId is set, so each saved item is placed by its own id and ParentGroupId.
            var retrieveItem = new RetrieveItem { RootId = Root };
            await retrieveItem.SaveConvertedToCache(renamed, cache);
            // G-H-d2 is not yet cached, so it is appended to G-H-sub after G-H-d1.
            await retrieveItem.SaveConvertedToCache(new Document { ItemId = "G-H-d2", ParentGroupId = "G-H-sub" }, cache);

            var deleted = (AdhocReport)await ((IServer)cache).FetchRequest(new RetrieveItem { ItemId = "G-H-new", RootId = Root });
            // The new item is found under the id the server gave it, still with the name it was
            // created with.
            Assert.Equal("New", deleted.Name);
            await new DeleteItem { Item = deleted, RootId = Root }.SaveConvertedToCache(deleted, cache);

            var root = await ((IServer)cache).FetchRequest(List);
            var sub = (Group)root.Elements[0];
            Assert.Equal(new[] { "G-H-a1", "G-H-d1", "G-H-d2" }, sub.Elements.Select(e => e.ItemId));
            Assert.Equal("Renamed", sub.Elements[0].Name);
            Assert.DoesNotContain(root.AllElements, e => e.ItemId == "G-H-new");
            // The stored view stays last after all updates.
            Assert.IsType<StoredView>(root.Elements.Last());
        }

        /// <summary>
        /// A RemoteServer over an in-process backend whose first session is already expired when
        /// the item list is asked for.
        /// </summary>
        private static async Task<(RemoteServer Server, ICacheServer Cache)> LoggedInServer()
        {
            // Download and database paths resolve into the system temp folder through
            // TempFilesystemHandler.
            Locator.CurrentMutable.RegisterConstant<IFilesystemHandler>(new TempFilesystemHandler());
            var logins = 0;
            var backend = new FakeBackend((method, token) =>
            {
                switch (method)
                {
                    case "login":
                        // Only the first login gets the "expired" token; Interlocked keeps the
                        // count correct if requests overlap.
                        var session = Interlocked.Increment(ref logins) == 1 ? "expired" : "valid";
                        return FakeBackend.Data($@"{{""Token"":""{session}"",""RootId"":""{Root}"",""major_version"":""2019"",""minor_version"":1,""Revision"":""7""}}");
                    case "retrieveList":
                        // Any token except "valid" gets a 400 with reason INTERN_INVALID, which
                        // the fetch must survive by logging in again.
                        return token == "valid" ? FakeBackend.Data(ListJson) : new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = "INTERN_INVALID" };
                    default:
                        // All other methods get a JSON null body.
                        return FakeBackend.Data("null");
                }
            });
            var user = new ZalvonixUser { Uri = new Uri("http://127.0.0.1:1/"), RootId = Root, InvalidateLastSessionOnLogin = false };
            var cache = CacheFactory.InMemory();
            // Every request goes through FakeBackend as the HttpClient's handler, so the URI on
            // port 1 is never contacted.
            var server = new RemoteServer(user, new SessionHandler(new HttpClient(backend)), cache, new ConnectionHandler { FireEvents = new IFireEvent[0] }, new ResourceContainer());
            // This login uses up the "expired" token, so the first list fetch is refused.
            await server.Login();
            return (server, cache);
        }

        private sealed class TempFilesystemHandler : IFilesystemHandler
        {
            public string GetDownloadPath(string filename) => System.IO.Path.Combine(System.IO.Path.GetTempPath(), filename);

            public string GetDatabasePath(IUser user) => this.GetDownloadPath(user.Identifier + ".db");
        }
    }
}
