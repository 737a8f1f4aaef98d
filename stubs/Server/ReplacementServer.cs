// Replacement of the remote reporting/OLAP server that the core library (001_VelreBex) talks to.
// An HTTP server bound to 127.0.0.1: the mobile API (one POST endpoint per backend version, dispatched
// on "Method", answers in the {"Meta","Data"} envelope, errors in the HTTP reason phrase), the report
// RPC endpoint, document and preview downloads, report pages, and on a second port a small SAML
// identity provider. Every answer is computed from the request and the data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Stubs.Server
{
    /// <summary>
    /// The replacement server. Start it on a given or free port; state changes (rename, favourite,
    /// save, delete, sessions) live in memory per instance.
    /// </summary>
    public sealed class ReplacementServer : IDisposable
    {
        private const string InvalidSession = "internal olap session is missing";

        private readonly ServerData data;
        private readonly object sync = new object();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly HashSet<string> samlRequests = new HashSet<string>();
        private readonly HashSet<string> samlResponses = new HashSet<string>();
        private HttpListener listener;
        private HttpListener identityProvider;

        /// <summary>
        /// Creates the server with the data of the given file, by default ServerData.json beside
        /// the assembly.
        /// </summary>
        public ReplacementServer(string dataFile = null)
        {
            this.data = ServerData.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "ServerData.json"));
        }

        public int Port { get; private set; }

        /// <summary>
        /// Port of the SAML identity provider.
        /// </summary>
        public int SamlPort { get; private set; }

        /// <summary>
        /// The account URL clients use: http://127.0.0.1:port/ with trailing slash.
        /// </summary>
        public Uri Url => new Uri($"http://127.0.0.1:{this.Port}/");

        public ServerData Data => this.data;

        /// <summary>
        /// While false, the server's port is closed, as by a server that is gone; sessions stay.
        /// </summary>
        public bool Answering
        {
            get => this.listener != null;
            set
            {
                if (value && this.listener == null)
                {
                    this.listener = this.Listen(this.Port, this.Handle);
                }
                else if (!value && this.listener != null)
                {
                    this.listener.Close();
                    this.listener = null;
                }
            }
        }

        /// <summary>
        /// Starts listening; port 0 picks a free port.
        /// </summary>
        public void Start(int port = 0, int samlPort = 0)
        {
            this.Port = port == 0 ? FreePort() : port;
            this.SamlPort = samlPort == 0 ? FreePort() : samlPort;
            this.listener = Listen(this.Port, this.Handle);
            this.identityProvider = Listen(this.SamlPort, this.HandleIdentityProvider);
        }

        public void Stop()
        {
            this.listener?.Close();
            this.identityProvider?.Close();
            this.listener = null;
            this.identityProvider = null;
        }

        public void Dispose()
        {
            this.Stop();
        }

        /// <summary>
        /// Forgets every session, as a server restart does; clients must log in again.
        /// </summary>
        public void DropSessions()
        {
            lock (this.sync)
            {
                this.sessions.Clear();
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private HttpListener Listen(int port, Func<HttpListenerContext, Task> handler)
        {
            var httpListener = new HttpListener();
            httpListener.Prefixes.Add($"http://127.0.0.1:{port}/");
            httpListener.Start();
            _ = Task.Run(async () =>
            {
                while (httpListener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await httpListener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => this.Answer(context, handler));
                }
            });
            return httpListener;
        }

        private async Task Answer(HttpListenerContext context, Func<HttpListenerContext, Task> handler)
        {
            try
            {
                await handler(context).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                try
                {
                    Write(context, 500, "SERVER_ERROR", "text/plain", Encoding.UTF8.GetBytes(exception.Message));
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        private Task Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            switch (path)
            {
                case "/api/v1/mobile":
                case "/api/v2/mobile":
                    return this.Api(context);
                case "/be/rpc.php":
                    return this.Rpc(context);
                case "/be/document.php":
                case "/be/preview.php":
                    this.File(context, path == "/be/preview.php");
                    return Task.CompletedTask;
                case "/ui/report/export":
                    this.ReportExport(context);
                    return Task.CompletedTask;
                case "/ui/report":
                case "/ui/report/frame":
                    this.ReportPage(context, path.EndsWith("frame", StringComparison.Ordinal));
                    return Task.CompletedTask;
            }
            if (path.StartsWith("/pages/", StringComparison.Ordinal) && path.EndsWith(".html", StringComparison.Ordinal))
            {
                this.LinkPage(context, path.Substring(7, path.Length - 12));
                return Task.CompletedTask;
            }
            Page(context, 404, "404 Not Found", "<p>Nothing is served at " + WebUtility.HtmlEncode(path) + ".</p>");
            return Task.CompletedTask;
        }

        // ------------------------------------------------------------------ mobile API

        /// <summary>
        /// A failed API call: HTTP status and the reason phrase the client maps.
        /// </summary>
        private sealed class ApiError : Exception
        {
            public ApiError(string reason, int status = 400) : base(reason)
            {
                this.Status = status;
            }

            public int Status { get; }
        }

        private sealed class Session
        {
            public string Token { get; set; }
            public User User { get; set; }
            public DateTime LastUse { get; set; }
            public string FileGroup { get; set; }
            public string FileHierarchy { get; set; }

            /// <summary>
            /// The reports opened in the session's report pages, oldest first: the page's active reports.
            /// </summary>
            public List<Item> Actives { get; } = new List<Item>();
        }

        private async Task Api(HttpListenerContext context)
        {
            string text;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                text = await reader.ReadToEndAsync().ConfigureAwait(false);
            }

            JsonObject body = null;
            try
            {
                body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
            }

            var method = Text(body, "Method");
            // A call without a method (the version probe) is answered "missing method".
            if (method == null)
            {
                Envelope(context, 400, "missing method", null);
                return;
            }

            try
            {
                JsonNode reply;
                lock (this.sync)
                {
                    reply = this.Call(context, method, body);
                }
                Envelope(context, 200, "success.", reply);
            }
            catch (ApiError error)
            {
                Envelope(context, error.Status, error.Message, null);
            }
            catch (ViewException error)
            {
                Envelope(context, 400, error.Message, null);
            }
        }

        private JsonNode Call(HttpListenerContext context, string method, JsonObject body)
        {
            switch (method)
            {
                case "login":
                    return this.Login(context, body);
                case "retrieveSamlAuthUrl":
                    var request = Guid.NewGuid().ToString("N");
                    this.samlRequests.Add(request);
                    return new JsonObject { ["IdpUrl"] = $"http://127.0.0.1:{this.SamlPort}/idp/sso?SAMLRequest={request}" };
                case "logout":
                    var closing = this.FindSession(context.Request);
                    if (closing != null)
                    {
                        this.sessions.Remove(closing.Token);
                    }
                    return null;
            }

            var session = this.FindSession(context.Request) ?? throw new ApiError(InvalidSession);
            var baseUrl = $"http://{context.Request.Url.Authority}/";
            switch (method)
            {
                case "ping":
                    return null;
                case "retrieveSamlLogoutUrl":
                    return new JsonObject { ["LogoutUrl"] = $"http://127.0.0.1:{this.SamlPort}/idp/logout?user={Uri.EscapeDataString(session.User.Name)}" };
                case "retrieveTheme":
                    return this.data.Theme.DeepClone();
                case "retrieveUserRights":
                    return new JsonObject { ["Write"] = session.User.Write, ["DimensionRight"] = session.User.DimensionRight };
                case "retrieveList":
                    return this.RetrieveList(session, body, baseUrl);
                case "retrieveItem":
                    return this.ItemOrStoredView(session, Text(body, "ItemId"), baseUrl);
                case "renameItem":
                    return this.Rename(session, body, baseUrl);
                case "setFavorite":
                    var favorite = this.FindItem(Text(body, "Id"));
                    if (favorite == null || favorite.Type == "group")
                    {
                        throw new ApiError("item not found");
                    }
                    favorite.IsFavorite = (bool?)Node(body, "Favorite") ?? false;
                    return this.ItemJson(favorite, baseUrl);
                case "saveItem":
                    return this.SaveItem(session, body);
                case "deleteItem":
                    return this.DeleteItem(session, body, baseUrl);
                case "retrieveStoredViews":
                    var database = Text(body, "Database");
                    var cube = Text(body, "Cube");
                    var views = this.VisibleStoredViews(session).Where(v => v.Database == database && v.Cube == cube);
                    return new JsonObject
                    {
                        ["views"] = new JsonArray(views.Select(v => (JsonNode)new JsonObject
                        {
                            ["Name"] = v.Name,
                            ["description"] = v.Description,
                            ["global"] = v.User == null,
                            ["view"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(v.View)),
                            ["Guid"] = v.Guid
                        }).ToArray())
                    };
                case "retrieveStoredView":
                    var storedView = this.VisibleStoredViews(session).FirstOrDefault(v => v.Guid == Text(body, "StoredViewId"))
                        ?? throw new ApiError("stored view not found");
                    return this.StoredViewJson(storedView);
                case "saveStoredView":
                    return this.SaveStoredView(session, body);
                case "deleteStoredView":
                    return this.DeleteStoredView(session, body);
                case "retrieveDatabases":
                    return new JsonObject { ["Databases"] = new JsonArray(this.data.Databases.Select(d => (JsonNode)d.Name).ToArray()) };
                case "retrieveCubes":
                    return new JsonObject
                    {
                        ["Cubes"] = new JsonArray(this.Database(body).Cubes.Select(c => (JsonNode)new JsonObject { ["Id"] = c.Id, ["Name"] = c.Name }).ToArray())
                    };
                case "retrieveCube":
                    return new JsonObject
                    {
                        ["Dimensions"] = new JsonArray(this.Cube(body).Dimensions.Select(d => (JsonNode)new JsonObject
                        {
                            ["Id"] = d.Id,
                            ["Name"] = d.Name,
                            ["HasGeoInformation"] = d.HasGeoInformation
                        }).ToArray())
                    };
                case "retrieveFilters":
                    var dimension = this.Database(body).Dimensions.FirstOrDefault(d => d.Id == ((int?)Node(body, "DimensionId") ?? -1))
                        ?? throw new ApiError("dimension not found");
                    var filters = dimension.Filters.Where(f => f.Global || f.Owner == session.User.Name);
                    return new JsonObject
                    {
                        ["ServerFilters"] = new JsonArray(filters.Select(f => (JsonNode)$"\"{f.Name}\";{(f.Global ? "true" : "false")}").ToArray())
                    };
                case "executeView":
                    return ViewEngine.Execute(this.Cube(body), FromBase64(Text(body, "ViewDefinition")), session.User.Name);
            }
            throw new ApiError("unknown method");
        }

        private JsonNode Login(HttpListenerContext context, JsonObject body)
        {
            var samlResponse = Text(body, "SamlResponse");
            var user = string.IsNullOrEmpty(samlResponse)
                ? this.data.Users.FirstOrDefault(u => !u.Saml && u.Name == Text(body, "Username") && u.Password == Text(body, "Password"))
                : this.SamlUser(samlResponse);
            if (user == null)
            {
                throw new ApiError("LOGIN_FAILED");
            }

            var session = new Session { Token = Guid.NewGuid().ToString("N"), User = user, LastUse = DateTime.UtcNow };
            this.sessions[session.Token] = session;

            // The server URL cookie comes first and alone in its header: the client finds it by
            // splitting the stored cookies on ';'.
            var serverUrl = Text(body, "Url") ?? $"http://{context.Request.Url.Authority}/";
            context.Response.Headers.Add("Set-Cookie", "jdx_mobile_server_url=" + Uri.EscapeDataString(serverUrl) + "; Path=/");
            context.Response.Headers.Add("Set-Cookie", "JDX_SID=" + session.Token + "; Path=/; HttpOnly");

            var reply = (JsonObject)this.data.Version.DeepClone();
            reply["Token"] = session.Token;
            reply["RootId"] = this.data.RootId;
            reply["ReportGroups"] = new JsonArray(this.data.ReportGroups.Select(g => (JsonNode)new JsonObject
            {
                ["Id"] = (string)g["Id"],
                ["Name"] = (string)g["Name"],
                ["Hierarchies"] = new JsonArray(g["Hierarchies"].AsArray().Select(h => (JsonNode)new JsonObject { ["Id"] = (string)h["Id"], ["Name"] = (string)h["Name"] }).ToArray())
            }).ToArray());
            return reply;
        }

        /// <summary>
        /// The SAML user named in a response this identity provider issued; each response is
        /// accepted once.
        /// </summary>
        private User SamlUser(string samlResponse)
        {
            try
            {
                var root = XDocument.Parse(FromBase64(samlResponse)).Root;
                var id = (string)root.Attribute("ID");
                var name = root.Descendants().FirstOrDefault(e => e.Name.LocalName == "NameID")?.Value;
                if (id == null || !this.samlResponses.Remove(id))
                {
                    return null;
                }
                return this.data.Users.FirstOrDefault(u => u.Saml && u.Name == name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The session of the token header; without that header, of the X-JDX-Token or JDX_SID
        /// cookie. A header naming a closed session is refused even when a cookie holds a newer
        /// one (the cookie of a login still in progress). Idle sessions expire.
        /// </summary>
        private Session FindSession(HttpListenerRequest request)
        {
            var header = request.Headers["X-JDX-Token"];
            var candidates = string.IsNullOrEmpty(header) ? new[] { request.Cookies["X-JDX-Token"]?.Value, request.Cookies["JDX_SID"]?.Value } : new[] { header };
            foreach (var token in candidates.Where(t => !string.IsNullOrEmpty(t)))
            {
                if (this.sessions.TryGetValue(token, out var session))
                {
                    if (DateTime.UtcNow - session.LastUse > TimeSpan.FromMinutes(this.data.SessionTimeoutMinutes))
                    {
                        this.sessions.Remove(token);
                        continue;
                    }
                    session.LastUse = DateTime.UtcNow;
                    return session;
                }
            }
            return null;
        }

        private Session FindSessionLocked(HttpListenerRequest request)
        {
            lock (this.sync)
            {
                return this.FindSession(request);
            }
        }

        // ------------------------------------------------------------------ items

        private string Prefix => this.data.RootId.Substring(0, this.data.RootId.LastIndexOf('-') + 1);

        private string ItemId(Item item)
        {
            return this.Prefix + item.Node;
        }

        private Item FindItem(string itemId)
        {
            return this.data.AllItems(this.data.Items).FirstOrDefault(i => this.ItemId(i) == itemId);
        }

        private IEnumerable<StoredViewEntry> VisibleStoredViews(Session session)
        {
            return this.data.StoredViews.Where(v => v.User == null || v.User == session.User.Name);
        }

        private JsonObject RetrieveList(Session session, JsonObject body, string baseUrl)
        {
            // A list asked for without a root (the user has not picked a report group yet) is the start hierarchy's.
            var root = Text(body, "Root") ?? this.data.RootId;
            var types = (Text(body, "ItemType") ?? string.Empty).Trim('{', '}').Split('|');
            List<Item> elements;
            string name;
            if (root == this.data.RootId)
            {
                elements = this.data.Items;
                name = this.HierarchyName(root) ?? root;
            }
            else if (this.FindItem(root) is Item group && group.Type == "group")
            {
                elements = group.Elements;
                name = group.Name;
            }
            else
            {
                // Another report hierarchy of the server holds no mobile items.
                name = this.HierarchyName(root) ?? throw new ApiError("item not found");
                elements = new List<Item>();
            }

            var allowed = new HashSet<string>(types.Select(t => t.TrimEnd('s')));
            return new JsonObject
            {
                ["ItemId"] = root,
                ["Name"] = name,
                ["ItemType"] = "group",
                ["Elements"] = new JsonArray(this.Filter(elements, allowed).Select(i => (JsonNode)this.ItemJson(i, baseUrl, allowed)).ToArray()),
                ["StoredViews"] = new JsonArray(types.Contains("storedViews")
                    ? this.VisibleStoredViews(session).Select(v => (JsonNode)this.StoredViewJson(v)).ToArray()
                    : Array.Empty<JsonNode>())
            };
        }

        private string HierarchyName(string rootId)
        {
            var parts = rootId.Split('-');
            var group = this.data.ReportGroups.FirstOrDefault(g => (string)g["Id"] == parts[0]);
            var hierarchy = group?["Hierarchies"].AsArray().FirstOrDefault(h => parts.Length == 3 && (string)h["Id"] == parts[1] && parts[2] == "root");
            return (string)hierarchy?["Name"];
        }

        /// <summary>
        /// The items of the requested types; a group stays when it holds such items or is empty.
        /// </summary>
        private IEnumerable<Item> Filter(IEnumerable<Item> items, HashSet<string> allowed)
        {
            return items.Where(i => i.Type == "group"
                ? i.Elements.Count == 0 || this.Filter(i.Elements, allowed).Any()
                : allowed.Contains(i.Type) || (i.Type == "frameset" && allowed.Contains("report")));
        }

        private JsonObject ItemJson(Item item, string baseUrl, HashSet<string> allowed = null)
        {
            var id = this.ItemId(item);
            var json = new JsonObject
            {
                ["ItemId"] = id,
                ["Name"] = item.Name,
                ["ItemType"] = item.Type,
                ["ParentGroupId"] = item.Parent == null ? this.data.RootId : this.ItemId(item.Parent)
            };
            // Only a saved item carries the time of its last change.
            if (item.Timestamp.HasValue)
            {
                json["Timestamp"] = item.Timestamp;
            }
            if (item.Type == "group")
            {
                var children = allowed == null ? item.Elements : this.Filter(item.Elements, allowed);
                json["Elements"] = new JsonArray(children.Select(c => (JsonNode)this.ItemJson(c, baseUrl, allowed)).ToArray());
                return json;
            }

            json["IsFavorite"] = item.IsFavorite;
            json["Tags"] = new JsonArray(item.Tags.Select(t => (JsonNode)t).ToArray());
            json["PreviewImageUrl"] = baseUrl + "be/preview.php?id=" + id;
            switch (item.Type)
            {
                case "report":
                case "frameset":
                    json["Url"] = baseUrl + "ui/report?id=" + id;
                    break;
                case "adhocreport":
                    json["ViewContent"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(item.View));
                    break;
                case "document":
                    json["MimeType"] = item.MimeType;
                    json["Url"] = item.MimeType == "text/html" ? baseUrl + "pages/" + id + ".html" : baseUrl + "be/document.php?id=" + id;
                    break;
            }
            return json;
        }

        private JsonObject StoredViewJson(StoredViewEntry view)
        {
            return new JsonObject
            {
                ["ItemId"] = view.Guid,
                ["Name"] = view.Name,
                ["ItemType"] = "storedviews",
                ["ParentGroupId"] = this.data.RootId,
                ["Database"] = view.Database,
                ["Cube"] = view.Cube,
                ["User"] = view.User,
                ["Description"] = view.Description,
                ["IsGlobal"] = view.User == null,
                ["ViewContent"] = view.View
            };
        }

        private JsonObject ItemOrStoredView(Session session, string itemId, string baseUrl)
        {
            var item = this.FindItem(itemId);
            if (item != null)
            {
                return this.ItemJson(item, baseUrl);
            }
            var view = this.VisibleStoredViews(session).FirstOrDefault(v => v.Guid == itemId) ?? throw new ApiError("item not found");
            return this.StoredViewJson(view);
        }

        private static void RequireWrite(Session session)
        {
            if (!session.User.Write)
            {
                throw new ApiError("permission denied");
            }
        }

        private JsonObject Rename(Session session, JsonObject body, string baseUrl)
        {
            RequireWrite(session);
            var newName = Text(body, "NewName");
            if (string.IsNullOrWhiteSpace(newName))
            {
                throw new ApiError("invalid name");
            }
            var itemId = Text(body, "ItemId");
            var item = this.FindItem(itemId);
            if (item != null)
            {
                item.Name = newName;
            }
            else
            {
                (this.VisibleStoredViews(session).FirstOrDefault(v => v.Guid == itemId) ?? throw new ApiError("item not found")).Name = newName;
            }
            return this.ItemOrStoredView(session, itemId, baseUrl);
        }

        /// <summary>
        /// Saves an ad-hoc report: without ItemId a new one (also a duplicate) in the given parent
        /// group or the root, otherwise an update of that report.
        /// </summary>
        private JsonObject SaveItem(Session session, JsonObject body)
        {
            RequireWrite(session);
            var view = FromBase64(Text(body, "ViewContent"));
            if (ViewEngine.ViewGuid(view) == null)
            {
                throw new ApiError("invalid view definition");
            }
            var name = Text(body, "Name");
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ApiError("invalid name");
            }

            var itemId = Text(body, "ItemId");
            var parent = this.FindItem(Text(body, "ParentGroupId"));
            parent = parent?.Type == "group" ? parent : null;
            Item item;
            if (string.IsNullOrEmpty(itemId))
            {
                item = new Item { Node = this.data.NewNode(), Type = "adhocreport" };
                (parent?.Elements ?? this.data.Items).Add(item);
                item.Parent = parent;
            }
            else
            {
                item = this.FindItem(itemId) ?? throw new ApiError("item not found");
                if (item.Type != "adhocreport")
                {
                    throw new ApiError("item is no ad-hoc report");
                }
            }

            item.Name = name;
            item.View = view;
            item.IsFavorite = (bool?)Node(body, "IsFavorite") ?? item.IsFavorite;
            item.Tags = Node(body, "Tags")?.AsArray().Select(t => (string)t).ToList() ?? item.Tags;
            item.Timestamp = (long?)Node(body, "TimeStamp") ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return new JsonObject { ["ItemId"] = this.ItemId(item), ["TimeStamp"] = item.Timestamp };
        }

        private JsonObject DeleteItem(Session session, JsonObject body, string baseUrl)
        {
            RequireWrite(session);
            var item = this.FindItem(Text(body, "ItemId")) ?? throw new ApiError("item not found");
            if (item.Type != "adhocreport")
            {
                throw new ApiError("item is no ad-hoc report");
            }
            var json = this.ItemJson(item, baseUrl);
            (item.Parent?.Elements ?? this.data.Items).Remove(item);
            return json;
        }

        private JsonObject SaveStoredView(Session session, JsonObject body)
        {
            RequireWrite(session);
            var view = FromBase64(Text(body, "View"));
            var guid = ViewEngine.ViewGuid(view) ?? throw new ApiError("invalid view definition");
            var cube = this.Cube(body);
            var owner = Text(body, "User");
            if (owner != null && owner != session.User.Name)
            {
                throw new ApiError("permission denied");
            }

            var entry = this.data.StoredViews.FirstOrDefault(v => v.Guid == guid);
            if (entry == null)
            {
                entry = new StoredViewEntry { Guid = guid };
                this.data.StoredViews.Add(entry);
            }
            else if (entry.User != null && entry.User != session.User.Name)
            {
                throw new ApiError("permission denied");
            }
            entry.Name = Text(body, "Name");
            entry.Description = Text(body, "Description");
            entry.Database = Text(body, "Database");
            entry.Cube = cube.Name;
            entry.User = owner;
            entry.View = view;
            return new JsonObject { ["Guid"] = guid };
        }

        private JsonObject DeleteStoredView(Session session, JsonObject body)
        {
            RequireWrite(session);
            var guid = Text(body, "Guid");
            var entry = this.VisibleStoredViews(session).FirstOrDefault(v => v.Guid == guid
                && (Text(body, "Database") ?? v.Database) == v.Database && (Text(body, "Cube") ?? v.Cube) == v.Cube)
                ?? throw new ApiError("stored view not found");
            this.data.StoredViews.Remove(entry);
            return new JsonObject { ["Guid"] = guid };
        }

        private Database Database(JsonObject body)
        {
            return this.data.Databases.FirstOrDefault(d => d.Name == Text(body, "Database")) ?? throw new ApiError("database not found");
        }

        private Cube Cube(JsonObject body)
        {
            return this.Database(body).Cubes.FirstOrDefault(c => c.Name == Text(body, "Cube")) ?? throw new ApiError("cube not found");
        }

        // ------------------------------------------------------------------ report RPC

        /// <summary>
        /// The report RPC endpoint: a list of [module, method, arguments] calls, answered with a
        /// list of [true, result].
        /// </summary>
        private async Task Rpc(HttpListenerContext context)
        {
            string text;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                text = await reader.ReadToEndAsync().ConfigureAwait(false);
            }

            var results = new JsonArray();
            try
            {
                lock (this.sync)
                {
                    var session = this.FindSession(context.Request) ?? throw new ApiError(InvalidSession);
                    var calls = JsonNode.Parse(text) as JsonArray ?? throw new ApiError("invalid call");
                    foreach (var call in calls)
                    {
                        var arguments = call[2].AsArray().Select(a => (string)a).ToList();
                        results.Add(new JsonArray(true, this.RpcCall(session, (string)call[1], arguments)));
                    }
                }
            }
            catch (ApiError error)
            {
                Write(context, 400, error.Message, "text/plain", Encoding.UTF8.GetBytes(error.Message));
                return;
            }
            catch (Exception exception) when (exception is System.Text.Json.JsonException || exception is InvalidOperationException || exception is NullReferenceException || exception is ArgumentOutOfRangeException)
            {
                Write(context, 400, "invalid call", "text/plain", Encoding.UTF8.GetBytes(exception.Message));
                return;
            }
            Write(context, 200, "OK", "application/json", Encoding.UTF8.GetBytes(results.ToJsonString()));
        }

        private JsonNode RpcCall(Session session, string method, List<string> arguments)
        {
            switch (method)
            {
                case "getReferenceNode":
                    // By the report's item id, or by the reference an active report's node gives.
                    var report = this.FindItem(string.Join("-", arguments)) ?? this.data.AllItems(this.data.Items).FirstOrDefault(i => i.Reference == string.Join("-", arguments));
                    if (report?.Reference == null)
                    {
                        throw new ApiError("node not found");
                    }
                    var reference = report.Reference.Split('-');
                    return new JsonObject
                    {
                        ["group"] = reference[0],
                        ["hierarchy"] = reference[1],
                        ["node"] = reference[2],
                        ["NodeId"] = reference[2],
                        ["name"] = (string)this.File(reference[0], reference[1], reference[2])?["Title"]
                    };
                case "treeSetGroup":
                    session.FileGroup = this.FileGroup(arguments[1]) != null ? arguments[1] : throw new ApiError("group not found");
                    session.FileHierarchy = null;
                    return true;
                case "treeSetHierarchy":
                    session.FileHierarchy = this.FileHierarchy(session.FileGroup, arguments[1]) != null ? arguments[1] : throw new ApiError("hierarchy not found");
                    return true;
                case "getNodeMeta":
                    // The node is looked up in the group and hierarchy the session has set.
                    var file = session.FileGroup == arguments[1] && session.FileHierarchy == arguments[2]
                        ? this.File(arguments[1], arguments[2], arguments[3])
                        : null;
                    if (file == null)
                    {
                        throw new ApiError("node not found");
                    }
                    return new JsonObject
                    {
                        ["path"] = "/" + (string)this.FileGroup(arguments[1])["Name"] + "/" + (string)this.FileHierarchy(arguments[1], arguments[2])["Name"] + "/" + (string)file["Name"],
                        ["name"] = (string)file["Title"],
                        ["type"] = "wss"
                    };
            }
            throw new ApiError("unknown method");
        }

        private JsonNode FileGroup(string group)
        {
            return this.data.ReportGroups.FirstOrDefault(g => (string)g["Id"] == group);
        }

        private JsonNode FileHierarchy(string group, string hierarchy)
        {
            return this.FileGroup(group)?["Hierarchies"].AsArray().FirstOrDefault(h => (string)h["Id"] == hierarchy);
        }

        private JsonNode File(string group, string hierarchy, string node)
        {
            return this.FileHierarchy(group, hierarchy)?["Files"]?.AsArray().FirstOrDefault(f => (string)f["Node"] == node);
        }

        // ------------------------------------------------------------------ files and pages

        /// <summary>
        /// Document or preview image download; the session comes from the token header or the
        /// cookies.
        /// </summary>
        private void File(HttpListenerContext context, bool preview)
        {
            Item item;
            lock (this.sync)
            {
                if (this.FindSession(context.Request) == null)
                {
                    Write(context, 400, InvalidSession, "text/plain", Encoding.UTF8.GetBytes(InvalidSession));
                    return;
                }
                item = this.FindItem(context.Request.QueryString["id"]);
            }

            byte[] content = null;
            if (preview && item != null && item.Type != "group")
            {
                var key = item.Preview ?? (this.data.DefaultPreviews.TryGetValue(item.Type, out var byType) ? byType : null);
                content = key != null && this.data.Images.TryGetValue(key, out var image) ? image : null;
            }
            else if (!preview && item?.Type == "document")
            {
                content = item.Content;
            }

            if (content == null)
            {
                context.Response.Headers.Add("X-JDX-Error", "true");
                Write(context, 404, "Not Found", "text/plain", Encoding.UTF8.GetBytes("file not found"));
                return;
            }
            if (!preview)
            {
                context.Response.Headers.Add("Content-Disposition", $"attachment; filename=\"{item.FileName}\"");
            }
            Write(context, 200, "OK", preview ? "image/png" : item.MimeType, content);
        }

        /// <summary>
        /// The page an HTML link document points to; links are public.
        /// </summary>
        private void LinkPage(HttpListenerContext context, string itemId)
        {
            Item item;
            lock (this.sync)
            {
                item = this.FindItem(itemId);
            }
            if (item?.MimeType != "text/html")
            {
                Page(context, 404, "404 Not Found", "<p>No such page.</p>");
                return;
            }
            Write(context, 200, "OK", "text/html; charset=utf-8", item.Content);
        }

        /// <summary>
        /// The web report page. Its title drives the app: "Zalvonix Web" for a report (its frame
        /// exposes the report API the app calls), the login title without a session, "404 Not
        /// Found" for an unknown report.
        /// </summary>
        private void ReportPage(HttpListenerContext context, bool frame)
        {
            Session session;
            Item report;
            lock (this.sync)
            {
                session = this.FindSession(context.Request);
                report = this.FindItem(context.Request.QueryString["id"]);
            }
            if (session == null)
            {
                Page(context, 200, "Zalvonix Web - Login", "<p>Please sign in.</p>");
                return;
            }
            if (report?.Reference == null)
            {
                Page(context, 404, "404 Not Found", "<p>No such report.</p>");
                return;
            }

            var reference = report.Reference.Split('-');
            var file = this.File(reference[0], reference[1], reference[2]);
            var title = (string)file?["Title"] ?? report.Name;
            var node = this.ReportNode(report);
            if (frame)
            {
                var script = "var Zalvonix = { wss: { book: { isLoadInProgress: function () { return false; } }, "
                    + "hl: { execDyn: function (path, name) { document.getElementById('path').textContent = path; } }, "
                    + "action: { refreshData: function () { location.reload(); } }, "
                    + "wnd: { active: { _title: " + JsonValue.Create(title).ToJsonString() + ", node: { getContentSize: function () { return document.body.scrollWidth + ',' + document.body.scrollHeight; } } } }, "
                    + "app: { activeSheet: { getSize: function () { return [document.body.scrollWidth, document.body.scrollHeight]; } } } } };";
                Page(context, 200, title, "<script>" + script + "</script><h1>" + WebUtility.HtmlEncode(title) + "</h1><p>"
                    + WebUtility.HtmlEncode((string)file?["Text"] ?? string.Empty) + "</p><p id=\"path\">" + WebUtility.HtmlEncode((string)node["path"]) + "</p>"
                    + "<p><a href=\"/ui/report/export?iid=" + report.Node + "&amp;id=" + Uri.EscapeDataString(this.ItemId(report)) + "\">PDF</a></p>");
                return;
            }
            List<Item> actives;
            lock (this.sync)
            {
                session.Actives.Remove(report);
                session.Actives.Add(report);
                actives = session.Actives.ToList();
            }
            var items = new JsonArray(actives.Select(active => (JsonNode)new JsonObject { ["raw"] = new JsonObject { ["referrer"] = this.ReportNode(active) } }).ToArray());
            var store = "var Ext = { getStore: function (name) { return { data: { items: " + items.ToJsonString() + " } }; } };";
            Page(context, 200, "Zalvonix Web", "<script>" + store + "</script><iframe id=\"WSSIFrame\" src=\"/ui/report/frame?id="
                + Uri.EscapeDataString(this.ItemId(report)) + "\" style=\"width:100%;height:100%;border:0\"></iframe>");
        }

        /// <summary>
        /// A report as a PDF document (an attachment named after the report); the session comes from the cookies, or
        /// from the cookie JDX_SID_&lt;iid&gt; = &lt;session&gt;-&lt;iid&gt; of the report instance.
        /// </summary>
        private void ReportExport(HttpListenerContext context)
        {
            var iid = context.Request.QueryString["iid"] ?? string.Empty;
            var instance = context.Request.Cookies["JDX_SID_" + iid]?.Value ?? string.Empty;
            Session session;
            Item report;
            lock (this.sync)
            {
                session = this.FindSession(context.Request)
                    ?? (instance.EndsWith("-" + iid, StringComparison.Ordinal) && this.sessions.TryGetValue(instance.Substring(0, instance.Length - iid.Length - 1), out var byInstance) ? byInstance : null);
                report = this.FindItem(context.Request.QueryString["id"]);
            }
            if (session == null || report?.Reference == null || report.Node != iid)
            {
                Page(context, session == null ? 400 : 404, session == null ? "Zalvonix Web - Login" : "404 Not Found", "<p>No such report.</p>");
                return;
            }

            var name = (string)this.ReportNode(report)["name"];
            context.Response.Headers.Add("Content-Disposition", "attachment; filename=" + name.Replace(' ', '_'));
            Write(context, 200, "OK", "application/pdf", Pdf(name));
        }

        /// <summary>
        /// A one-page PDF document showing the text.
        /// </summary>
        private static byte[] Pdf(string text)
        {
            var stream = "BT /F1 18 Tf 20 80 Td (" + text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 144] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(stream) + " >>\nstream\n" + stream + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(offset => pdf.Append(offset.ToString("D10")).Append(" 00000 n \n"));
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// The node of a report's file as the report page's store gives it.
        /// </summary>
        private JsonObject ReportNode(Item report)
        {
            var reference = report.Reference.Split('-');
            var file = this.File(reference[0], reference[1], reference[2]);
            return new JsonObject
            {
                ["group"] = reference[0],
                ["hierarchy"] = reference[1],
                ["node"] = reference[2],
                ["name"] = (string)file?["Title"] ?? report.Name,
                ["path"] = "/" + (string)this.FileGroup(reference[0])?["Name"] + "/" + (string)this.FileHierarchy(reference[0], reference[1])?["Name"] + "/" + (string)file?["Name"]
            };
        }

        // ------------------------------------------------------------------ SAML identity provider

        /// <summary>
        /// The identity provider on the second port: its sign-in page holds the SAMLResponse for
        /// the SAML user (the one named by ?user=, else the first), its sign-out page ends there.
        /// </summary>
        private Task HandleIdentityProvider(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (path == "/idp/logout")
            {
                Page(context, 200, "Signed out", "<p>" + WebUtility.HtmlEncode(context.Request.QueryString["user"] ?? string.Empty) + " is signed out.</p>");
                return Task.CompletedTask;
            }

            User user;
            string responseId = "_" + Guid.NewGuid().ToString("N");
            lock (this.sync)
            {
                var request = context.Request.QueryString["SAMLRequest"];
                var name = context.Request.QueryString["user"];
                user = path == "/idp/sso" && request != null && this.samlRequests.Remove(request)
                    ? this.data.Users.FirstOrDefault(u => u.Saml && (name == null || u.Name == name))
                    : null;
                if (user != null)
                {
                    this.samlResponses.Add(responseId);
                }
            }
            if (user == null)
            {
                Page(context, 400, "Sign in to your account", "<p>Unknown sign-in request.</p>");
                return Task.CompletedTask;
            }

            // Unlike a Response as SAML 2.0 defines it, this one has no Version attribute and no
            // Status element, both required there, and its Assertion lacks the ID, Version,
            // IssueInstant and Issuer the standard requires of an assertion; SamlUser reads only
            // the Response's ID and the NameID.
            var assertion = new XElement(XName.Get("Response", "urn:oasis:names:tc:SAML:2.0:protocol"),
                new XAttribute("ID", responseId),
                new XAttribute("IssueInstant", DateTime.UtcNow.ToString("o")),
                new XElement(XName.Get("Assertion", "urn:oasis:names:tc:SAML:2.0:assertion"),
                    new XElement(XName.Get("Subject", "urn:oasis:names:tc:SAML:2.0:assertion"),
                        new XElement(XName.Get("NameID", "urn:oasis:names:tc:SAML:2.0:assertion"), user.Name))));
            var value = Convert.ToBase64String(Encoding.UTF8.GetBytes(assertion.ToString(SaveOptions.DisableFormatting)));
            // The form posts the response on to the server; without scripts the page offers a link there.
            Page(context, 200, "Sign in to your account", "<form method=\"post\" action=\"" + this.Url + "\"><p>Signed in as " + WebUtility.HtmlEncode(user.Name)
                + "</p><input type=\"hidden\" name=\"SAMLResponse\" value=\"" + value + "\"/></form><p><a href=\"" + this.Url + "\">Continue</a></p>");
            return Task.CompletedTask;
        }

        // ------------------------------------------------------------------ helpers

        private static JsonNode Node(JsonObject body, string name)
        {
            return body?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        private static string Text(JsonObject body, string name)
        {
            var node = Node(body, name);
            return node is JsonValue value && value.TryGetValue<string>(out var text) ? text : node?.ToString();
        }

        private static string FromBase64(string value)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value ?? string.Empty));
            }
            catch (FormatException)
            {
                throw new ApiError("invalid view definition");
            }
        }

        private static void Envelope(HttpListenerContext context, int status, string message, JsonNode data)
        {
            var envelope = new JsonObject
            {
                ["Meta"] = new JsonObject { ["Code"] = status, ["Message"] = message },
                ["Data"] = data
            };
            Write(context, status, status == 200 ? "OK" : message, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(envelope.ToJsonString()));
        }

        private static void Page(HttpListenerContext context, int status, string title, string body)
        {
            var html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title></head><body>" + body + "</body></html>";
            Write(context, status, null, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
        }

        private static void Write(HttpListenerContext context, int status, string reason, string contentType, byte[] content)
        {
            var response = context.Response;
            response.StatusCode = status;
            if (reason != null)
            {
                response.StatusDescription = reason;
            }
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
            response.Close();
        }
    }
}
