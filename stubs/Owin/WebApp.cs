// Stand-in for Owin, Microsoft.Owin.Hosting and Microsoft.AspNet.WebApi.Owin, which are not served:
// WebApp.Start<Startup>(url) creates the startup class, calls its Configuration with an app builder,
// and serves the url with System.Net.HttpListener, handing each request to System.Web.Http's
// HttpServer built on the configuration given to UseWebApi; Dispose stops it.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Hosting;
using Microsoft.Owin.Hosting;

namespace Owin
{
    public interface IAppBuilder
    {
    }

    public static class WebApiAppBuilderExtensions
    {
        /// <summary>
        /// Serves the Web API of the configuration
        /// </summary>
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            ((AppBuilder)builder).Configuration = configuration;
            return builder;
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    internal class AppBuilder : global::Owin.IAppBuilder
    {
        /// <summary>
        /// Only the last configuration passed to UseWebApi is kept, unlike Katana, which adds a Web
        /// API middleware to the pipeline on each call.
        /// </summary>
        internal HttpConfiguration Configuration { get; set; }
    }

    public static class WebApp
    {
        /// <summary>
        /// Starts serving the url with the Web API that TStartup's Configuration sets up
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var builder = new AppBuilder();
            typeof(TStartup).GetMethod("Configuration").Invoke(Activator.CreateInstance<TStartup>(), new object[] { builder });
            // If Configuration never calls UseWebApi, this is null and the HttpServer constructor
            // throws, whereas Katana would start a server with an empty pipeline.
            return new HttpListenerServer(url, builder.Configuration);
        }
    }

    internal class HttpListenerServer : IDisposable
    {
        private static readonly string[] ContentHeaders = { "Content-Length", "Transfer-Encoding", "Connection", "Keep-Alive" };
        private readonly HttpListener listener = new HttpListener();
        private readonly HttpMessageInvoker invoker;
        private readonly HttpConfiguration configuration;

        internal HttpListenerServer(string url, HttpConfiguration configuration)
        {
            this.configuration = configuration;
            invoker = new HttpMessageInvoker(new HttpServer(configuration));
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    Task.Run(() => Serve(context));
                }
                catch (HttpListenerException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest incoming = context.Request;
                var request = new HttpRequestMessage(new HttpMethod(incoming.HttpMethod), incoming.Url);
                if (incoming.HasEntityBody)
                {
                    request.Content = new StreamContent(incoming.InputStream);
                }
                foreach (string name in incoming.Headers.AllKeys)
                {
                    if (!request.Headers.TryAddWithoutValidation(name, incoming.Headers.GetValues(name)))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(name, incoming.Headers.GetValues(name));
                    }
                }
                // VirtualPathRoot is fixed at "/" in this stub, whereas the Web API OWIN adapter
                // takes it from the request's path base, so under a url with a path after the
                // port, routes resolve differently than under Katana.
                request.SetRequestContext(new HttpRequestContext { IsLocal = incoming.IsLocal, Configuration = configuration, VirtualPathRoot = "/" });

                using (HttpResponseMessage response = await invoker.SendAsync(request, CancellationToken.None))
                {
                    HttpListenerResponse outgoing = context.Response;
                    outgoing.StatusCode = (int)response.StatusCode;
                    outgoing.StatusDescription = response.ReasonPhrase ?? response.StatusCode.ToString();
                    var headers = response.Headers.Concat(response.Content?.Headers ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>>>());
                    foreach (var header in headers.Where(h => !ContentHeaders.Contains(h.Key, StringComparer.OrdinalIgnoreCase)))
                    {
                        outgoing.Headers.Add(header.Key, string.Join(",", header.Value));
                    }
                    byte[] body = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync();
                    outgoing.ContentLength64 = body.Length;
                    outgoing.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
            invoker.Dispose();
        }
    }
}
