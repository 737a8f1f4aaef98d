namespace ValsaNix.Droid.Implementation
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using VelreBex;
    using ValsaNix.Models;
    using Splat;

    [Service]
    public class DownloadFileService : IntentService, IEnableLogger
        {
            public DownloadFileService() : base("DownloadFileService"){
            }

            protected override void OnHandleIntent(Intent intent)
            {
                var url = intent.GetStringExtra("url");
                var headers = intent.GetStringArrayExtra("headers");
                var path = intent.GetStringExtra("path");

                // create cookie container with cookies from the headers
                CookieContainer cookieContainer = new CookieContainer();

                foreach (var header in headers)
                {
                    var keyValue = header.Split(':');
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[1].Contains(";"))
                        {
                            var values = keyValue[1].Split(';');
                            foreach (var value in values)
                            {
                                try
                                {
                                    var k_v_Cookie = value.Split('=');
                                    var key = WebUtility.UrlEncode(k_v_Cookie[0].Trim());
                                    var cookieValue = WebUtility.UrlEncode(k_v_Cookie[1]);
                                    cookieContainer.Add(new Uri(url), new Cookie(key, cookieValue));
                                }
                                catch (Exception) { }
                            }
                        }
                        else
                        {
                            cookieContainer.Add(new Uri(url), new Cookie(keyValue[0], keyValue[1]));
                        }
                    }
                }

                HttpClientHandler clientHandler = new HttpClientHandler
                {
                    CookieContainer = cookieContainer
                };

                Task.Run(async () =>
                {
                    try
                    {
                        using var httpClient = new HttpClient(clientHandler);

                        var pdfStream = Task.Run(() => httpClient.GetStreamAsync(url)).Result;

                        using var memoryStream = new System.IO.MemoryStream();
                        await pdfStream.CopyToAsync(memoryStream);
                        var byteArray = memoryStream.ToArray();
                        System.IO.File.WriteAllBytes(path, memoryStream.ToArray());
                    }
                    catch (Exception) { }
                });

            }
        }
}
