/*
 * Builds the OWIN pipeline by mounting Web API, with settings from WebApiConfig.Register, on the
 * app builder.
 */
using System.Web.Http;
using Owin;
using DirectConfigAPI;

namespace DirectConfigAPI.Host
{
    public class Startup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config); // Reference the shared Web API Config
            appBuilder.UseWebApi(config);
        }
    }
}
