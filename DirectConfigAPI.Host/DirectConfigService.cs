/*
 * Starts a self-hosted OWIN web server set up by Startup when Start is called, and shuts it down
 * on Stop.
 */
using System;
using System.Configuration;
using Microsoft.Owin.Hosting;

namespace DirectConfigAPI.Host
{
    public class DirectConfigService
    {
        private IDisposable _server;

        public void Start()
        {
            var port = ConfigurationManager.AppSettings["Port"];
            // The + wildcard listens on every host name, and a missing or empty Port setting falls
            // back to 2020.
            var baseUrl = $"http://+:{(string.IsNullOrEmpty(port) ? "2020" : port)}/";
            _server = WebApp.Start<Startup>(baseUrl);
        }

        public void Stop()
        {
            _server?.Dispose(); // Stop the OWIN server
        }
    }
}
