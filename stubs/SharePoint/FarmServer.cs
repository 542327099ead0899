// Stand-in for the SharePoint server's HTTP side: a loopback server on the farm folder of
// SharePointStandIn.Farm that answers DocIdRedir.aspx links and document URLs.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace SharePointStandIn
{
    /// <summary>
    /// Answers GET and HEAD: ".../_layouts/15/DocIdRedir.aspx?ID=x" with a 302 to the document's
    /// absolute URL, a document's URL with 200 and its bytes, anything else with 404.
    /// </summary>
    public sealed class FarmServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private volatile bool stopped;

        /// <summary>Starts serving at the prefix, e.g. "http://127.0.0.1:18091/".</summary>
        public FarmServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Stops serving.</summary>
        public void Dispose()
        {
            stopped = true;
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (stopped)
                {
                    return;
                }

                Answer(context.Request, context.Response);
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            try
            {
                string url = request.Url.PathAndQuery;
                string target = Farm.Resolve(url);
                string path = Farm.PathOf(request.Url.AbsolutePath);
                if (target != url)
                {
                    response.Redirect(new Uri(request.Url, target).AbsoluteUri);
                }
                else if (System.IO.File.Exists(path) && !Path.GetFileName(path).StartsWith("."))
                {
                    byte[] bytes = System.IO.File.ReadAllBytes(path);
                    response.ContentLength64 = bytes.Length;
                    if (request.HttpMethod != "HEAD")
                    {
                        response.OutputStream.Write(bytes);
                    }
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (FileNotFoundException)
            {
                response.StatusCode = 404;
            }
            catch (Exception)
            {
                response.StatusCode = 500;
            }

            response.Close();
        }
    }
}
