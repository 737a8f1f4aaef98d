/*
 * Manages the client's connection to a backend server: it logs a user in with username/password or
 * a SAML response, holds the resulting session, and sends API, report and file requests carrying
 * the session's instance and token headers. Login reads the server's reported version to pick the
 * mobile-backend version, and that choice sets the path every later Fetch posts to. The request
 * methods throw NotOnlineSession unless Session is an online session, and Fetch and
 * FetchReportRequest pass the shared cancellation source's token, which Login recreates and Logout
 * cancels. Tokens and login cookies are kept in secure storage so a later login can first log out
 * the previous server session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelreBex.Exception.Session;
using VelreBex.Model;
using VelreBex.Request;
using VelreBex.Request.Report;
using VelreBex.Server.Session;
using VelreBex.Server.User;
using Newtonsoft.Json;
using Plugin.DownloadManager.Abstractions;
using Splat;
using Xamarin.Essentials;

namespace VelreBex.Server.SessionHandler
{
    /// <summary>
    /// Every change of Session goes through one private setter that raises SessionChanged, so
    /// subscribers see each login, logout and offline switch. Requests made through the shared
    /// Client report failures as RequestException, and Login turns those into LoginException
    /// reasons.
    /// </summary>
    public class SessionHandler : ISessionHandler, IEnableLogger
    {
        /// <summary>
        /// Shared by Fetch and FetchReportRequest, and by FetchFile when set. Logout cancels it to
        /// abort requests in flight, and Login assigns a new one just before it sets an online
        /// Session, so the public Fetch methods only read it after it exists.
        /// </summary>
        CancellationTokenSource globalCancellationTokenSource;
        /// <summary>
        /// Starts unauthorized, so Fetch, FetchReportRequest, FetchFile, DownloadFile and Logout
        /// throw NotOnlineSession until Login succeeds.
        /// </summary>
        private ISession session = new UnauthorizedSession();

        /// <summary>
        /// The cookie container starts empty. The login-cookie handling in the private fetch
        /// methods fills it, ClearCookies expires its entries, and DownloadFile reads it to build
        /// an explicit Cookie header.
        /// </summary>
        public SessionHandler(HttpClient client)
        {
            Client = client;
            CookieContainer = new CookieContainer();
        }

        public event EventHandler<ISession> SessionChanged;

        public HttpClient Client { get; }

        public ISession Session
        {
            get => session;

            // The value is stored before the event fires, so a handler that reads Session sees the
            // new session.
            private set
            {
                session = value;
                SessionChanged?.Invoke(this, value);
            }
        }

        public CookieContainer CookieContainer { get; set; }

        /// <summary>
        /// Holds the enum's default value until the first Login sets it. TestReachability, Fetch
        /// and InvalidateLastSession all build their endpoint URLs from it.
        /// </summary>
        public BackEndVersion BackEndVersion { get; private set; }

        /// <summary>
        /// Counts the server as reachable only when a GET to the current backend path returns JSON
        /// whose meta message is exactly "missing method". A timeout, an HTTP failure, a body that
        /// isn't JSON, or a null Meta all throw into the catch, which returns false.
        /// </summary>
        public async Task<bool> TestReachability(Uri uri)
        {
            try
            {
                // The path is joined by string concatenation, not Uri combination, so the text of
                // uri is followed directly by the backend string.
                var request = new HttpRequestMessage(HttpMethod.Get, uri + BackEndVersion.GetBackendString());
                var cts = new CancellationTokenSource();
                // After 20 seconds SendAsync is cancelled, and the resulting exception is caught
                // below, which makes the result false.
                cts.CancelAfter(TimeSpan.FromSeconds(20));
                var response = await Client.SendAsync(request, cts.Token).ConfigureAwait(false);
                var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var json = JsonConvert.DeserializeObject<ServerResponse<object>>(jsonString);

                return (json.Meta.Message == "missing method");
            }
            catch (System.Exception e)
            {
                this.Log().Info("TestReachability: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Tests credentials by doing a real Login, so a true result also replaces Session, sets
        /// BackEndVersion and may save tokens. The reachability probe runs first so an unreachable
        /// server fails fast instead of waiting for the login timeout.
        /// </summary>
        public async Task<bool> TestCredentials(IUser user)
        {
            var serverReachable = await TestReachability(user.Uri).ConfigureAwait(false);

            if (!serverReachable)
            {
                return false;
            }

            try
            {
                await Login(user).ConfigureAwait(false);
            }
            catch (LoginException e)
            {
                this.Log().Warn("Login Exception occured" + e.Message);
                return false;
            }
            catch (System.Exception e)
            {
                this.Log().Warn("Unknown Exception" + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a Login request for the user type, posts it through the private Fetch with a
        /// fresh instance token, then picks the backend version and installs the new online
        /// session. Server error reasons are rethrown as LoginException.
        /// </summary>
        public async Task<ISession> Login(IUser user)
        {
            // Expires cookies left from an earlier session on this server before the new login
            // sets its own.
            ClearCookies(user.Uri);

            Login request;

            // A SAML user first goes through the SAML service, and the response it returns
            // replaces username and password. Any other IUser type throws NotSupportedException
            // before a request is sent.
            switch (user)
            {
                case IZalvonixUser zalvonixUser:
                    request = new Login
                    {
                        Url = zalvonixUser.Uri,
                        Username = zalvonixUser.Username,
                        Password = zalvonixUser.Password
                    };
                    break;
                case ISamlUser samlUser:
                    var samlService = Locator.Current.GetService<ISamlService>();
                    var samlResponse = await samlService.GetSamlResponse(samlUser);

                    request = new Login
                    {
                        Url = samlUser.Uri,
                        SamlResponse = samlResponse
                    };
                    break;
                default:
                    throw new NotSupportedException($"Unsupported user type: {user}");
            }

            // A GUID without its four hyphens leaves 32 hex characters. This becomes the
            // X-JDX-Inst value for the login call and is stored on the session as InstanceToken
            // for every later request.
            var token = Guid.NewGuid().ToString().Replace("-", string.Empty);
            // The previous session's logout is started without being awaited, so it runs alongside
            // this login. It builds its URL from BackEndVersion before this login updates it,
            // which means it uses the version chosen by the last login in this process.
            if (user?.InvalidateLastSessionOnLogin ?? false)
            {
                _ = InvalidateLastSession(user);
            }

            try
            {
                var source = new CancellationTokenSource();
                // Limits the login call to 30 seconds. A cancelled send surfaces as
                // TaskCanceledException and is mapped to the Timeout reason below.
                source.CancelAfter(TimeSpan.FromSeconds(30));
                // No session token exists yet, so jdxToken is null and the private Fetch leaves
                // out the X-JDX-Token header.
                var newSession = await Fetch<Login, OnlineSession>(user, request, token, null, cancellationToken: source.Token).ConfigureAwait(false);

                newSession.InstanceToken = token;

                // Worked cases: version 2019.4 or 2020.2 takes the V1 branch, while 2020.3 or
                // 2021.0 probes for V2 first.
                if (newSession.MajorVersion > 2020 || (newSession.MajorVersion == 2020 && newSession.MinorVersion >= 3))
                {
                    /* Versions >= 2020.3 support Mobile Backend v1 and also Mobile Backend v2
                     * Check if V2 is available on this zalvonix instance
                     */
                    var v2Available = await TestMobileBackendV2Availability(user.Uri);
                    // The probe returns false on any error or timeout, so a failed check falls
                    // back to V1.
                    BackEndVersion = v2Available == true ? BackEndVersion.V2 : BackEndVersion.V1;
                }
                else 
                {
                    /* Versions < 2020.3 only support Mobile Backend v1
                    */
                    BackEndVersion = BackEndVersion.V1;

                }

                // From here on, Fetch posts to the path of the chosen version.
                this.Log().Info("Set the mobile-backend version to: "+ BackEndVersion.GetBackendString());

                // A new cancellation source replaces the one cancelled by Logout, before the
                // session that lets Fetch and FetchFile use it.
                globalCancellationTokenSource = new CancellationTokenSource();
                Session = newSession;

                // Tokens are saved only in the foreground. The save is not awaited, so the session
                // is returned before storage finishes.
                if (!VelreBex.IsInBackground)
                {
                    _ = SaveTokensInSecureStorage(newSession, user);
                }

                return newSession;
            }
            catch (RequestException exception)
            {
                switch (exception.Reason)
                {
                    case RequestException.ErrorReason.LicenseExpired:
                        throw new LoginException(LoginException.ErrorReason.LicenseExpired, exception.InnerException);
                    case RequestException.ErrorReason.LicenseLimit:
                        throw new LoginException(LoginException.ErrorReason.LicenseLimit, exception.InnerException);
                    case RequestException.ErrorReason.InvalidSession:
                        throw new LoginException(LoginException.ErrorReason.ServerProblem, exception.InnerException);
                    case RequestException.ErrorReason.LoginFailed:
                        throw new LoginException(LoginException.ErrorReason.WrongCredentials);
                    default:
                        throw;
                }
            }
            catch (HttpRequestException exception)
            {
                throw new LoginException(LoginException.ErrorReason.NotFoud, exception);
            }
            catch (TaskCanceledException exception)
            {
                throw new LoginException(LoginException.ErrorReason.Timeout, exception);
            }
            catch (System.Exception ex)
            {
                this.Log().Warn(ex, string.Empty);

                throw;
            }
            finally
            {
                if (user is SamlUser)
                {
                    Locator.Current.GetService<ISamlService>().DismissSamlViewModel();
                }
            }
        }

        /// <summary>
        /// Cancels the shared source first, so requests in flight that use its token stop before
        /// the logout call. If the logout request fails, the error is only logged: Session, cookies
        /// and stored tokens stay as they were, while the shared token stays cancelled.
        /// </summary>
        public async Task Logout(IUser user)
        {
            globalCancellationTokenSource.Cancel();
            var logout = new Logout();
            if (Session is IOnlineSession onlineSession == false)
            {
                this.Log().Warn("Tried to fetch a request, but wasn't logged in.");
                throw new RequestException(RequestException.ErrorReason.NotOnlineSession);
            }

            try
            {
                // Uses a new, uncancelled token because the shared one was just cancelled. The
                // session's own instance and session tokens identify what the server should close.
                await Fetch<Logout, EmptyResponse>(user, logout, onlineSession.InstanceToken, onlineSession.Token, new CancellationTokenSource().Token);
                // The session is reset and local state cleared only after the server accepted the
                // logout, since any throw above jumps to the catch.
                Session = new UnauthorizedSession();

                ClearCookies(user.Uri);
                RemoveTokensFromSecureStorage(user);

            }
            catch (System.Exception ex)
            {
                this.Log().Info("Logout failed.");
                this.Log().Info(ex.Message);
            }
        }
        /// <summary>
        /// Works without a session: it calls the private Fetch directly with a throwaway instance
        /// token and no session token, so it can run before the SAML login.
        /// </summary>
        public async Task<SamlAuthUrl> RequestSamlAuthUrl(IUser user)
        {
            var samlAuthUrlRequest = new RequestSamlAuthUrl();
            var token = Guid.NewGuid().ToString().Replace("-", string.Empty);

            return await Fetch<RequestSamlAuthUrl, SamlAuthUrl>(user, samlAuthUrlRequest, token, null);
        }

        /// <summary>
        /// Expires this server's cookies and switches to an offline session, which raises
        /// SessionChanged.
        /// </summary>
        public void EnterOfflineMode(Uri uri)
        {
            ClearCookies(uri);
            Session = new OfflineSession();
        }

        /// <summary>
        /// Hands the transfer to the platform download manager instead of HttpClient, so the
        /// session headers and cookies must be passed explicitly as a header dictionary. The
        /// response object is built by the request from the download file.
        /// </summary>
        async Task<TResponse> ISessionHandler.DownloadFile<TRequest, TResponse>(IUser user, TRequest request)
        {
            if (Session is IOnlineSession onlineSession == false)
            {
                throw new RequestException(RequestException.ErrorReason.NotOnlineSession);
            }

            // The relative path is the user identifier joined with the request's cache key. The
            // first extension returned for the MIME type then replaces any extension in it. If
            // that lookup throws, for example for an unknown or empty type, the path keeps its
            // original name.
            var filePath = Path.Combine(user.Identifier.ToString(), request.CacheKey);
            try
            {
                var ext = MimeTypeMap.List.MimeTypeMap.GetExtension(request.MimeType).First();
                filePath = Path.ChangeExtension(filePath, ext);
            }
            catch (System.Exception) { }

            var manager = Locator.Current.GetService<IDownloadManager>();

            var headers = new Dictionary<string, string>
            {
                { "X-JDX-Token", onlineSession.Token },
                { "X-JDX-Inst", onlineSession.InstanceToken },
                { "Cookie", CookieContainer.GetCookieHeader(user.Uri) },
                { "FilePath", filePath },
                { "Accept-Encoding", "identity" }
            };

            IDownloadFile file = manager.CreateDownloadFile(new Uri(user.Uri, request.Path).AbsoluteUri, headers);
            manager.Start(file);
            var response = await request.CreateResponse(file);

            // Download responses are given the same relative path under which the file was
            // requested.
            if (response is IDownloadResponse downloadResponse)
            {
                downloadResponse.FilePath = filePath;
            }

            return response;
        }

        /// <summary>
        /// Makes a GET to the request's own path with the session headers and parses the body
        /// through the request. It uses the shared token when one exists, and otherwise an
        /// uncancellable token.
        /// </summary>
        async Task<TResponse> ISessionHandler.FetchFile<TRequest, TResponse>(IUser user, TRequest request)
        {
            if (Session is IOnlineSession onlineSession == false)
            {
                throw new RequestException(RequestException.ErrorReason.NotOnlineSession);
            }

            var httpRequest = new HttpRequestMessage(HttpMethod.Get, new Uri(user.Uri, request.Path));
            httpRequest.Headers.Add("X-JDX-Inst", onlineSession.InstanceToken);
            httpRequest.Headers.Add("X-JDX-Token", onlineSession.Token);


            var httpResponse = await Client.SendAsync(httpRequest, globalCancellationTokenSource?.Token ?? new CancellationTokenSource().Token).ConfigureAwait(false);

            // Checks again after the send, so a Logout that lands after the response arrived still
            // aborts the parse.
            globalCancellationTokenSource?.Token.ThrowIfCancellationRequested();

            // A server can report failure with an X-JDX-Error header of "true" even on a success
            // status. That header is treated as an error.
            httpResponse.Headers.TryGetValues("X-JDX-Error", out var jdxError);
            var containsError = jdxError?.Contains("true") == true;

            // Order matters: a 400 status always means an invalid session, even with the error
            // header. Otherwise the error header or a 404 means not found, and anything else means
            // an unreachable server. For example, 500 with the error header gives NotFound, and
            // 503 without it gives UnreachableServer.
            if (!httpResponse.IsSuccessStatusCode || containsError || null == httpResponse.Content)
            {
                if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    throw new RequestException(RequestException.ErrorReason.InvalidSession);
                }

                if (containsError)
                {
                    throw new RequestException(RequestException.ErrorReason.NotFound);
                }

                if (httpResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    // zalvonix 11.0.0 File cannot be found
                    throw new RequestException(RequestException.ErrorReason.NotFound);
                }

                throw new RequestException(RequestException.ErrorReason.UnreachableServer);
            }

            //Workaround, because svg never has a legit thumbnail. It just tries to download the image every time again.
            //This workaround write the svg content inside an txt file, to avoid downloading every time again.
            try
            {
                // For preview images, any cached text file for the item is deleted first, so a
                // stale SVG entry does not outlive a new non-SVG preview. The body is then saved
                // as text only if it contains "svg". Errors here are only logged and don't block
                // the parse.
                if (request is PreviewImageRequest previewImageRequest)
                {
                    var cacheFilePath = Xamarin.Essentials.FileSystem.CacheDirectory + "/" + previewImageRequest.Item.ItemId + ".txt";
                    if(File.Exists(cacheFilePath))
                    {
                        File.Delete(cacheFilePath);
                    }

                    var responseSvg = await httpResponse.Content.ReadAsStringAsync();
                    if(responseSvg.Contains("svg"))
                    {
                        File.WriteAllText(cacheFilePath, responseSvg);
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.Log().Info(ex.Message);
            }

            //END WORKAROUND

            var stream = await httpResponse.Content.ReadAsStreamAsync();

            return await request.ParseResponse(stream);
        }

        /// <summary>
        /// The entry point for normal API calls: it takes the tokens from the current online
        /// session and passes the shared cancellation token to the private overload.
        /// </summary>
        public async Task<TResponse> Fetch<TRequest, TResponse>(IUser user, TRequest request)
            where TRequest : IApiRequest<TResponse>
            where TResponse : class, IResponse
        {
            if (Session is IOnlineSession onlineSession == false)
            {
                this.Log().Warn("Tried to fetch a request, but wasn't logged in.");
                throw new RequestException(RequestException.ErrorReason.NotOnlineSession);
            }

            return await Fetch<TRequest, TResponse>(user, request, onlineSession.InstanceToken, onlineSession.Token, cancellationToken: globalCancellationTokenSource.Token).ConfigureAwait(false);
        }

        /// <summary>
        /// Same gatekeeping as Fetch, but for report requests, which post their own body to their
        /// own path.
        /// </summary>
        public async Task<TResponse> FetchReportRequest<TRequest, TResponse>(IUser user, TRequest request)
            where TRequest : IReportRequest<TResponse>
            where TResponse : class, IResponse
        {
            if (Session is IOnlineSession onlineSession == false)
            {
                throw new RequestException(RequestException.ErrorReason.NotOnlineSession);
            }

            return await FetchReportRequestt<TRequest, TResponse>(user, request, onlineSession.InstanceToken, onlineSession.Token, cancellationToken: globalCancellationTokenSource.Token).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike Fetch, the body comes from the request's GetRequestBody and is posted to
        /// request.Path, not to the backend endpoint. Only a 400 status is examined by reason
        /// phrase, and any other failure means an unreachable server.
        /// </summary>
        private async Task<TResponse> FetchReportRequestt<TRequest, TResponse>(IUser user, TRequest request, string token, string jdxToken, CancellationToken? cancellationToken = null)
            where TRequest : IReportRequest<TResponse>
            where TResponse : class, IResponse
        {
            this.Log().Info($"Fetching request ({request.Method}) with user {user.Uri} - {(user as IZalvonixUser)?.Username ?? "Saml user"}");

            var body = request.GetRequestBody();
            this.Log().Debug("Body for request: {0}", body);
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, new Uri(user.Uri, request.Path));
            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpRequest.Headers.Add("X-JDX-Inst", token);
            if (!string.IsNullOrEmpty(jdxToken))
            {
                httpRequest.Headers.Add("X-JDX-Token", jdxToken);
            }

            var requestContent = new StringContent(body);
            var json = await requestContent.ReadAsStringAsync();

            httpRequest.Content = requestContent;
            var httpResponse = await Client.SendAsync(httpRequest, cancellationToken ?? new CancellationTokenSource().Token).ConfigureAwait(false);

            // Catches a cancellation that arrived after the response was already received.
            cancellationToken?.ThrowIfCancellationRequested();

            if (!httpResponse.IsSuccessStatusCode || null == httpResponse.Content)
            {
                if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Reason phrases are compared exactly, including case. A phrase that matches
                    // none of them falls through to the generic error below.
                    if (httpResponse.ReasonPhrase == "LICENSE_CCLIMIT")
                    {
                        this.Log().Warn("Request {0} failed with 'License Limit'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.LicenseLimit);
                    }

                    if (httpResponse.ReasonPhrase == "internal olap session is missing" ||
                        httpResponse.ReasonPhrase == "Bad Request")
                    {
                        this.Log().Warn("Request {0} failed with 'Invalid Session'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.InvalidSession);
                    }

                    if (httpResponse.ReasonPhrase == "cookie file not found. please check your CFG_TMP_DIR variable.")
                    {
                        this.Log().Warn("Request {0} failed with 'Cookie file not found'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.CookieFileNotFound);
                    }

                    if (httpResponse.ReasonPhrase == "LOGIN_FAILED")
                    {
                        this.Log().Warn("Request {0} failed with 'LOGIN_FAILED'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.LoginFailed);
                    }

                    if (httpResponse.ReasonPhrase == "BACKEND_UNAVAIL")
                    {
                        this.Log().Warn("Request {0} failed with 'BACKEND_UNAVAIL'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.BackendUnavaiable);
                    }

                    this.Log().Warn("Request {0} failed with 'Unknown server error'", request.Method);
                    // The server's reason phrase itself becomes the exception message, so callers
                    // can still see it.
                    throw new RequestException(httpResponse.ReasonPhrase);
                }

                this.Log().Warn("Request {0} failed with 'Unreachable Server'", request.Method);
                throw new RequestException(RequestException.ErrorReason.UnreachableServer);
            }

            var responseContent = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

            this.Log().Debug($"Request {request.Method} returned: {responseContent}");

            // Replaces the stored cookies with the Set-Cookie values of a login response and saves
            // the joined string for a later InvalidateLastSession. A missing Set-Cookie header
            // makes GetValues throw, which is only logged.
            if (request is Login login)
            {
                try
                {
                    var headers = httpResponse.Headers;

                    // parse cookies to string
                    var cookies = headers.GetValues("Set-Cookie");
                    string cookiesString = string.Empty;
                    // invalidate previous cookies 
                    var cookieCollection = CookieContainer.GetCookies(httpRequest.RequestUri);

                    foreach (Cookie cookie in cookieCollection)
                    {
                        cookie.Expired = true;
                    }
                    // set new cookies 
                    foreach (var cookie in cookies)
                    {

                        CookieContainer.SetCookies(httpRequest.RequestUri, cookie);
                        if(string.IsNullOrEmpty(cookiesString))
                        { 
                            cookiesString += cookie; 
                        }
                        else
                        {
                            cookiesString = cookiesString + ";" + cookie;
                        }
                    }

                    if (!user.Identifier.Equals(Guid.Empty))
                    {
                        SecureStorage.SetAsync("oldCookies", cookiesString);
                    }

                   
                }
                catch
                {
                    this.Log().Debug($"Header 'Set-Cookie' not found.");
                }
            }

            // The request type decides how the raw response text becomes TResponse.
            return request.DynamicDeserialize(responseContent);
        }

        /// <summary>
        /// Core sender used by the public Fetch, Login, Logout and RequestSamlAuthUrl. Callers pass
        /// the instance token, and the session token when one exists. Each request is a JSON POST
        /// to the backend path, and the reply is unwrapped from the server envelope.
        /// </summary>
        private async Task<TResponse> Fetch<TRequest, TResponse>(IUser user, TRequest request, string token, string jdxToken, CancellationToken? cancellationToken = null)
            where TRequest : IApiRequest<TResponse>
            where TResponse : class, IResponse
        {
            this.Log().Info($"Fetching request ({request.Method}) with user {user.Uri} - {(user as IZalvonixUser)?.Username ?? "Saml user"}");

            // The whole request object is the JSON body. The login body is hidden from logs
            // because it holds the password or SAML response.
            var body = JsonConvert.SerializeObject(request);
            this.Log().Debug($"Body for request: {((request is Login) ? "(hidden)" : body)}");
            // Every call posts to the same backend-version path, so the request kind travels only
            // in the serialized body.
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, new Uri(user.Uri, BackEndVersion.GetBackendString()));
            httpRequest.Headers.Add("X-JDX-Inst", token);
            if (!string.IsNullOrEmpty(jdxToken))
            {
                httpRequest.Headers.Add("X-JDX-Token", jdxToken);
            }

            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpRequest.Content = new StringContent(body, Encoding.UTF8, "application/json");
            httpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // This sets a default header on the shared Client, so every later request sent through
            // it also asks to close the connection.
            Client.DefaultRequestHeaders.ConnectionClose = true;
            var httpResponse = await Client.SendAsync(httpRequest, cancellationToken ?? new CancellationTokenSource().Token).ConfigureAwait(false);

            cancellationToken?.ThrowIfCancellationRequested();

            if (!httpResponse.IsSuccessStatusCode || null == httpResponse.Content)
            {
                // Both 400 and 500 are read by reason phrase, and the first match wins. For
                // example, a 500 with "Internal Server Error" becomes InvalidSession, an unknown
                // phrase becomes a generic RequestException, and a 503 becomes UnreachableServer.
                if (httpResponse.StatusCode == HttpStatusCode.BadRequest || httpResponse.StatusCode == HttpStatusCode.InternalServerError)
                {
                    if (httpResponse.ReasonPhrase == "LICENSE_EXPIRED")
                    {
                        this.Log().Warn("Request {0} failed with 'License Expired'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.LicenseExpired);
                    }

                    if (httpResponse.ReasonPhrase == "LICENSE_CCLIMIT")
                    {
                        this.Log().Warn("Request {0} failed with 'License Limit'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.LicenseLimit);
                    }

                    if (httpResponse.ReasonPhrase == "internal olap session is missing" ||
                        httpResponse.ReasonPhrase == "Bad Request" ||
                        httpResponse.ReasonPhrase == "Internal Server Error" ||
                        httpResponse.ReasonPhrase == "INTERN_INVALID")
                    {
                        this.Log().Warn("Request {0} failed with 'Invalid Session'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.InvalidSession);
                    }

                    if (httpResponse.ReasonPhrase == "cookie file not found. please check your CFG_TMP_DIR variable.")
                    {
                        this.Log().Warn("Request {0} failed with 'Cookie file not found'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.CookieFileNotFound);
                    }

                    if (httpResponse.ReasonPhrase == "LOGIN_FAILED")
                    {
                        this.Log().Warn("Request {0} failed with 'LOGIN_FAILED'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.LoginFailed);
                    }

                    if (httpResponse.ReasonPhrase == "BACKEND_UNAVAIL")
                    {
                        this.Log().Warn("Request {0} failed with 'BACKEND_UNAVAIL'", request.Method);
                        throw new RequestException(RequestException.ErrorReason.BackendUnavaiable);
                    }

                    this.Log().Warn("Request {0} failed with 'Unknown server error'", request.Method);
                    throw new RequestException(httpResponse.ReasonPhrase);
                }

                this.Log().Warn("Request {0} failed with 'Unreachable Server'", request.Method);
                throw new RequestException(RequestException.ErrorReason.UnreachableServer);
            }

            var responseContent = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

            this.Log().Debug("Request {0} returned: {1}", request.Method, (request is Login) ? "(hidden)" : responseContent);

            // Captures cookies only when the user wants the last session invalidated at the next
            // login. Existing cookies for the endpoint are marked expired, then each Set-Cookie
            // value is added. The values are joined with ";", so headers "a=1; Path=/" and "b=2"
            // become "a=1; Path=/;b=2", which InvalidateLastSession later splits on ";".
            if (request is Login login && user.InvalidateLastSessionOnLogin)
            {
                try
                {
                    this.Log().Info("Extracting cookies from login response.");
                    var headers = httpResponse.Headers;

                    // parse cookies to string
                    var cookies = headers.GetValues("Set-Cookie");
                    string cookiesString = string.Empty;
                    // invalidate previous cookies 
                    var cookieCollection = CookieContainer.GetCookies(httpRequest.RequestUri);

                    foreach(Cookie cookie in cookieCollection)
                    {
                        cookie.Expired = true;
                    }
                    // set new cookies 
                    foreach(var cookie in cookies)
                    {

                        CookieContainer.SetCookies(httpRequest.RequestUri, cookie);
                        if(string.IsNullOrEmpty(cookiesString))
                        { 
                            cookiesString += cookie; 
                        }
                        else
                        {
                            cookiesString = cookiesString + ";" + cookie;
                        }
                    }

                    // An empty identifier skips storage, matching the other secure-storage
                    // helpers. The write is started without being awaited.
                    if (!user.Identifier.Equals(Guid.Empty))
                    {
                        SecureStorage.SetAsync("oldCookies", cookiesString);
                    }
                }
                catch
                {
                    this.Log().Debug($"Header 'Set-Cookie' not found.");
                }
            }

            // Success requires a non-null Data in the envelope. If it is null, the request's
            // EmptyResponseFallback is used when it has type TResponse, and otherwise the call
            // fails with InvalidData.
            var response = JsonConvert.DeserializeObject<ServerResponse<TResponse>>(responseContent);

            if (response.Data != null)
            {
                this.Log().Info($"Request {request.Method} succeeded with - {response}");
                return response.Data;
            }

            if (request.EmptyResponseFallback is TResponse fallback)
            {
                this.Log().Info($"Request {request.Method} succeeded with empty fallback response");
                return fallback;
            }

            this.Log().Warn($"Request {request.Method} failed with 'Invalid data'");
            throw new RequestException(RequestException.ErrorReason.InvalidData);
        }

      /// <summary>
      /// Probes for the V2 backend with a separate HttpClient and a 20 second limit. It uses the
      /// same "missing method" check as TestReachability, and any exception, including
      /// cancellation, returns false.
      /// </summary>
      private async Task<bool> TestMobileBackendV2Availability(Uri uri)
        { 
            CancellationTokenSource cancelationTokenSrc = new CancellationTokenSource();
            cancelationTokenSrc.CancelAfter(TimeSpan.FromSeconds(20));

            try
            {
                Task<bool> outerTask = Task.Run(async () =>		
                {		
                    HttpClient client = new HttpClient();		
                    var request = new HttpRequestMessage(HttpMethod.Get, uri + BackEndVersion.V2.GetBackendString());		
                    Task<HttpResponseMessage> responseTask = client.SendAsync(request, cancelationTokenSrc.Token);	
                    // Waiting with the token throws OperationCanceledException once 20 seconds
                    // pass. The outer catch turns that into false.
                    responseTask.Wait(cancelationTokenSrc.Token);
                    var response = await responseTask;
                    var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    var json = JsonConvert.DeserializeObject<ServerResponse<object>>(jsonString);
                            
                    if(json.Meta.Message == "missing method")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }, cancelationTokenSrc.Token);

                return await outerTask;
            }
            catch (System.Exception e)
            {
                this.Log().Warn("Unable to check v2 existance: " + e.Message);
                return false;
            }	
        }

        /// <summary>
        /// Logs out the session saved by the previous login, using the stored instance token,
        /// session token and cookie string. It runs only in the foreground for users with a
        /// non-empty identifier, and only when all three values exist and the stored server URL has
        /// the same scheme and host as the current server. All failures are logged and never reach
        /// Login.
        /// </summary>
        private async Task InvalidateLastSession(IUser user)
        {
            try
            {
                if (!VelreBex.IsInBackground && !user.Identifier.Equals(Guid.Empty))
                {
                    var logout = new Logout();

                    this.Log().Info("Retrieving tokens from keychain... ");
                    // get previously saved tokens
                    var last_InstanceToken = await SecureStorage.GetAsync("zalvonix_instanceToken");
                    var last_token = await SecureStorage.GetAsync("zalvonix_Token");
                    var cookie_String = await SecureStorage.GetAsync("oldCookies");

                    // extract url and cookies                                        
                    var cookieElements = cookie_String?.Split(new string[] { ";" }, StringSplitOptions.None);
                    var serverUrlElement = cookieElements?.FirstOrDefault(element => element.Contains("jdx_mobile_server_url="));
                    var encodedServerUrl = serverUrlElement?.Remove(0, "jdx_mobile_server_url=".Length);
                    var decodedServerUrl = System.Web.HttpUtility.UrlDecode(encodedServerUrl);
                    var cookieServerUrl = string.IsNullOrWhiteSpace(decodedServerUrl) ? null : new Uri(decodedServerUrl);

                    var currentServerUrl = new Uri(user.Uri, BackEndVersion.GetBackendString());

                    if (!string.IsNullOrWhiteSpace(last_InstanceToken) &&
                        !string.IsNullOrWhiteSpace(last_token) &&
                        !string.IsNullOrWhiteSpace(cookie_String) &&
                        cookieServerUrl != null &&
                        currentServerUrl != null &&
                        cookieServerUrl.Scheme.Equals(currentServerUrl.Scheme) &&
                        cookieServerUrl.Host.Equals(currentServerUrl.Host)
                        )
                    {
                        this.Log().Info(" >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>   Trying to logout from last session using tokens ... ");
                        // With UseCookies off, the handler sends the manually set Cookie header as
                        // it is, without applying a cookie container.
                        using (var handler = new HttpClientHandler { UseCookies = false })
                        {

                            using (var client = new HttpClient(handler))
                            {
                                await Task.Run(async () =>
                                {
                                    try
                                    {
                                        var httpRequest = new HttpRequestMessage(HttpMethod.Post, currentServerUrl);

                                        httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                        httpRequest.Headers.Add("X-JDX-Inst", last_InstanceToken);
                                        httpRequest.Headers.Add("X-JDX-Token", last_token);
                                        httpRequest.Headers.Add("Cookie", cookie_String);

                                        var json = JsonConvert.SerializeObject(logout);
                                        httpRequest.Content = new StringContent(json);

                                        var result = await client.SendAsync(httpRequest);
                                        // The stored tokens are removed as soon as the send
                                        // returns, whatever the status code. The next login then
                                        // has nothing to invalidate until new tokens are saved.
                                        RemoveTokensFromSecureStorage(user);
                                        this.Log().Info(string.Empty);
                                    }
                                    catch (System.Exception e)
                                    {
                                        this.Log().Warn("Exception occured when trying to LogingOut before Login. " + e?.ToString());
                                    }


                                });
                            }
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                this.Log().Warn(e);
            }
        }

        /// <summary>
        /// Clears any existing cookie as we either assume a closed session or a new zalvonix instance
        /// </summary>
        private void ClearCookies(Uri uri)
        {
            var cookieCollection = CookieContainer.GetCookies(uri);
            foreach (Cookie cookie in cookieCollection)
            {
                cookie.Expires = DateTime.Now.Subtract(TimeSpan.FromDays(1));
            }
        }

        /// <summary>
        /// Skipped for users with an empty identifier. Storage failures are logged and don't affect
        /// the login that started the save.
        /// </summary>
        private async Task SaveTokensInSecureStorage(OnlineSession onlineSession, IUser user)
        {
            if (user.Identifier.Equals(Guid.Empty))
            {
                return;
            }
            try
            {
                 this.Log().Info("Saving tokens in keychain... ");
                await SecureStorage.SetAsync("zalvonix_instanceToken", onlineSession.InstanceToken);
                await SecureStorage.SetAsync("zalvonix_Token", onlineSession.Token);
            }
            catch (System.Exception e)
            {
                this.Log().Warn("Unable to set tokens in keychain!: "+ e?.ToString());
            }
        }

        /// <summary>
        /// Does nothing in the background or for an empty identifier. Otherwise it removes all
        /// three keys that InvalidateLastSession reads, so a later login won't try to log out this
        /// session.
        /// </summary>
        private void RemoveTokensFromSecureStorage(IUser user)
        {
            if (VelreBex.IsInBackground)
            {
                return;
            }
            if (user.Identifier.Equals(Guid.Empty))
            {
                return;
            }
            try
            {
                this.Log().Info("removing tokens in keychain... ");
                SecureStorage.Remove("zalvonix_instanceToken");
                SecureStorage.Remove("zalvonix_Token");
                SecureStorage.Remove("oldCookies");
            }
            catch (System.Exception e)
            {
                this.Log().Warn("Unable to remove tokens in keychain!: " + e?.ToString());
            }



        }
    }
}
