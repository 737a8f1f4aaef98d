// Stand-in for Android (Mono.Android): the JavaScript of a WebView's page. The page's inline scripts, and those of
// its frames, run in a JavaScript interpreter (Jint) over a small document: the elements that have an id (their
// text and attributes), window.frames and location.reload. Frames share the page's global object. The page's
// text and links are given for the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using Jint.Runtime.Interop;

namespace Android.Webkit
{
    public partial class WebView
    {
        private static readonly Regex ScriptPattern = new Regex("<script\\b([^>]*)>(.*?)</script>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex FramePattern = new Regex("<iframe\\b[^>]*\\bsrc=\"([^\"]+)\"", RegexOptions.IgnoreCase);
        private static readonly Regex ElementPattern = new Regex("<(\\w+)\\b([^>]*\\bid=\"[^\"]+\"[^>]*)>(.*?)</\\1>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex AttributePattern = new Regex("([\\w-]+)=\"([^\"]*)\"");

        private Engine engine;
        private static readonly Regex LinkPattern = new Regex("<a\\b[^>]*\\bhref=\"([^\"]+)\"[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private List<string> pages = new List<string>();
        private List<string> pageUrls = new List<string>();

        /// <summary>
        /// The links of the page and its frames: their text and the address they lead to.
        /// </summary>
        public IList<KeyValuePair<string, string>> Links => this.pages.SelectMany((page, index) => LinkPattern.Matches(page).Cast<Match>().Select(link =>
            new KeyValuePair<string, string>(WebUtility.HtmlDecode(Regex.Replace(link.Groups[2].Value, "<[^>]*>", string.Empty)).Trim(), new System.Uri(new System.Uri(this.pageUrls[index]), WebUtility.HtmlDecode(link.Groups[1].Value)).AbsoluteUri))).ToList();
        private Dictionary<string, Element> elements = new Dictionary<string, Element>();

        /// <summary>
        /// The text the page and its frames show, with what their scripts have written into the elements.
        /// </summary>
        public string Text
        {
            get
            {
                var text = string.Concat(this.pages.Select(page => ElementPattern.Replace(Regex.Replace(page, "<(script|style|title)\\b.*?</\\1>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline), element =>
                    this.elements.TryGetValue(AttributePattern.Matches(element.Groups[2].Value).Cast<Match>().FirstOrDefault(attribute => attribute.Groups[1].Value == "id")?.Groups[2].Value ?? string.Empty, out var shown) ? " " + shown.TextContent + " " : element.Value)));
                return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " ")), "\\s+", " ").Trim();
            }
        }

        /// <summary>
        /// Runs the script in the shown page; its result as JSON, "null" for none or when it fails.
        /// </summary>
        public static string RunPageScript(WebView view, string script)
        {
            try
            {
                var result = view.engine?.Evaluate(script) ?? JsValue.Undefined;
                var json = new JsonSerializer(view.engine).Serialize(result, JsValue.Undefined, JsValue.Undefined);
                return json.IsUndefined() ? "null" : json.ToString();
            }
            catch (Exception)
            {
                return "null";
            }
        }

        private void RunPageScripts(string url, string content)
        {
            var pages = this.pages = new List<string> { content };
            this.pageUrls = new List<string> { url };
            foreach (Match frame in FramePattern.Matches(content))
            {
                try
                {
                    var frameUrl = new System.Uri(new System.Uri(url), WebUtility.HtmlDecode(frame.Groups[1].Value)).AbsoluteUri;
                    using (var response = this.Fetch(ref frameUrl))
                    {
                        pages.Add(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                        this.pageUrls.Add(frameUrl);
                    }
                }
                catch (Exception exception) when (!(exception is OutOfMemoryException))
                {
                    // A frame that does not load runs no scripts.
                }
            }

            var elements = this.elements = new Dictionary<string, Element>();
            this.engine = new Engine(options => options.TimeoutInterval(TimeSpan.FromSeconds(5))
                .SetTypeResolver(new TypeResolver { MemberNameComparer = StringComparer.OrdinalIgnoreCase }));
            this.engine.SetValue("document", new Document(elements, Regex.Match(content, "<body[^>]*>(.*)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value));
            this.engine.SetValue("location", new Location(this));
            this.engine.Execute("var window = this; window.frames = [window];");
            foreach (var page in pages)
            {
                foreach (Match element in ElementPattern.Matches(page))
                {
                    var item = new Element { TextContent = WebUtility.HtmlDecode(Regex.Replace(element.Groups[3].Value, "<[^>]*>", string.Empty)) };
                    foreach (Match attribute in AttributePattern.Matches(element.Groups[2].Value))
                    {
                        item.SetAttribute(attribute.Groups[1].Value, WebUtility.HtmlDecode(attribute.Groups[2].Value));
                    }

                    if (item.GetAttribute("id") != null)
                    {
                        elements[item.GetAttribute("id")] = item;
                    }
                }

                foreach (Match script in ScriptPattern.Matches(page))
                {
                    try
                    {
                        this.engine.Execute(script.Groups[2].Value);
                    }
                    catch (Exception exception) when (!(exception is OutOfMemoryException))
                    {
                        // A failing script stops, as in a browser, and the next one runs.
                    }
                }
            }
        }

        public sealed class Document
        {
            private readonly IDictionary<string, Element> elements;

            internal Document(IDictionary<string, Element> elements, string body)
            {
                this.elements = elements;
                this.Body = new Element { InnerHTML = body };
            }

            /// <summary>
            /// The page's body: its markup as the page gave it.
            /// </summary>
            public Element Body { get; }

            public Element GetElementById(string id)
            {
                return id != null && this.elements.TryGetValue(id, out var element) ? element : null;
            }
        }

        public sealed class Element
        {
            private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

            public string TextContent { get; set; }

            public string InnerHTML { get; set; }

            public string GetAttribute(string name)
            {
                return this.attributes.TryGetValue(name, out var value) ? value : null;
            }

            public void SetAttribute(string name, string value)
            {
                this.attributes[name] = value;
            }
        }

        public sealed class Location
        {
            private readonly WebView view;

            internal Location(WebView view)
            {
                this.view = view;
            }

            public string Href => this.view.Url;

            public void Reload()
            {
                this.view.LoadUrl(this.view.Url);
            }
        }
    }
}
