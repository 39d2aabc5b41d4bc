/*
 * Sets up Web API in order. It loads log4net configuration and installs a trace writer that sends
 * Web API trace records to log4net. It adds a global filter that admits only local requests and
 * enables CORS for the origins in the CorsOrigins app setting, with any header or method. Finally
 * it maps attribute routes, followed by a conventional api/{controller}/{action}/{id} route.
 */
using DirectConfigAPI.Filters;
using log4net;
using log4net.Config;
using System;
using System.Configuration;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Tracing;


namespace DirectConfigAPI
{
    public class DirectConfigApiTracer : ITraceWriter
    {
        public void Trace(HttpRequestMessage request, string category, TraceLevel level, Action<TraceRecord> traceAction)
        {
            // traceAction fills the record before it is logged. There is no level filtering here,
            // so every category and level is written.
            TraceRecord rec = new TraceRecord(request, category, level);
            traceAction(rec);
            WriteLog(rec);
        }

        private static void WriteLog(TraceRecord rec)
        {
            // Log line format is "Category;Operator;Message".
            var msg = rec.Category + ";" + rec.Operator + ";" + rec.Message;

            if (rec.Exception != null)
            {
                // Environment.StackTrace is the stack at this logging call, not the exception's
                // own trace; the exception itself goes to log4net separately.
                msg = msg + ";" + Environment.StackTrace;
                _logger.Error(msg, rec.Exception);
                return;
            }
            _logger.Info(msg);
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(DirectConfigApiTracer));  
    }

    public static class WebApiConfig
    {
        public static void Register(System.Web.Http.HttpConfiguration config)
        {
            // Loads log4net settings from the application's configuration file before any logger
            // here writes.
            XmlConfigurator.Configure();
            config.Services.Replace(typeof(ITraceWriter), new DirectConfigApiTracer());
            //Allow only local host to request
            config.Filters.Add(new LocalRequestOnlyAttribute());
            // Enable CORS for the origins of the CorsOrigins setting
            var cors = new EnableCorsAttribute(origins: ConfigurationManager.AppSettings["CorsOrigins"], headers: "*", methods: "*");
            config.EnableCors(cors);
            // Web API routes
            config.MapHttpAttributeRoutes();
     
            // Attribute routes are mapped first; this conventional route serves controllers
            // without them, with id optional.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = System.Web.Http.RouteParameter.Optional }
            );
        }
    }
}
