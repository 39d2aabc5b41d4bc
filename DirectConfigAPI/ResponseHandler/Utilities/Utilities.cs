/*
 * Shared helpers for the API: a ChekTimer singleton that delays and then triggers a service
 * restart, the JSON shapes used for status and error bodies, and a model binder that deserializes
 * request bodies with Json.NET. ChekTimer's two flags are public so other code can raise them, and
 * they are examined on each timer tick. The tick runs DCSRestart.bat from the application folder
 * once a restart request has stood through a quiet tick.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Timers;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using DeviceLayer;
using log4net;

namespace DirectConfigAPI.ResponseHandler.Utilities
{
    public class ChekTimer
    {
        public Timer aTimer = null;
        private static ChekTimer instance;
        private static String restartbatchpath = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ChekTimer));

        public bool exitFlag
        {
            get;set;
        }
        public bool IsrestartRequired
        {
            get;set;
        }

        /// <summary>
        /// Created lazily on first access; the same object is returned afterwards.
        /// </summary>
        public static ChekTimer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ChekTimer();
                }
                return instance;
            }
        }

        /// <summary>
        /// Process.Start failures, such as a missing batch file, are logged with the full path
        /// instead of being thrown into the timer callback.
        /// </summary>
        public void RestartServiceBatch()
        {
            try 
            {
                //restart service by running the batch file
                System.Diagnostics.Process.Start(restartbatchpath + "DCSRestart.bat");
            }
            catch (Exception ex)
            {
                _logger.Error("Restart of the service failed: " + restartbatchpath + "DCSRestart.bat", ex);
            }
        }

        /// <summary>
        /// Matches ElapsedEventHandler, so it can be attached to a Timer's Elapsed event. Raising
        /// exitFlag arms a restart: the next tick copies true into IsrestartRequired and clears
        /// exitFlag. The tick after that runs the batch only if exitFlag stayed false; if it was
        /// raised again, the restart is re-armed and waits one more tick.
        /// </summary>
        public void Check_timeelaped(object source, ElapsedEventArgs e)
        {
            if (!exitFlag && IsrestartRequired != exitFlag)
            {
                IsrestartRequired = exitFlag;
                RestartServiceBatch();
            }
            else
            {
                IsrestartRequired = exitFlag;
                exitFlag = false;
            }
        }
    }

    /// <summary>
    /// Error body built by MessageCode.GetStatusCode.
    /// </summary>
    public class StatusCode
    {
        //Holds common status code information
        public string status
        {
            get; set;
        }
        public string message
        {
            get; set;
        }
        public string description
        {
            get; set;
        }
    }

    /// <summary>
    /// Same fields as StatusCode plus the memory banks involved; built by
    /// MessageCode.GetStatusCodeMBAll.
    /// </summary>
    public class StatusCodeMBAll
    {
        //Holds common status code information
        public string status
        {
            get; set;
        }
        public string message
        {
            get; set;
        }
        public string description
        {
            get; set;
        }
        public IEnumerable<IMemoryBankAll> memorybankIds
        {
            get; set;
        }
    }

    /// <summary>
    /// Payload of server/v1/status, filled by DCSServiceDetails.
    /// </summary>
    public class ServerStatus
    {
         public string serverSwVersion
        {
            get; set;
        }
        public string serverSwLifecycle
        {
            get; set;
        }
        public string serverStatus
        {
            get; set;
        }
    }

    public class JsonModelBinder : IModelBinder
    {
        //deserializes the request's JSON body into the bound model
        private readonly JsonSerializerSettings _settings;
        /// <summary>
        /// TypeNameHandling.None ignores any $type metadata in the body, so the JSON cannot choose
        /// which .NET type is created. NullValueHandling.Ignore skips null values, so those members
        /// keep their defaults.
        /// </summary>
        public JsonModelBinder()
        {
            _settings = new JsonSerializerSettings();
            _settings.TypeNameHandling = TypeNameHandling.None;
            _settings.NullValueHandling = NullValueHandling.Ignore;
        }

        /// <summary>
        /// Reads the whole body synchronously and deserializes it to the parameter's type. Any
        /// failure, such as malformed JSON, returns false and leaves the model unset.
        /// </summary>
        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            try
            {
                HttpContent httpContent = actionContext.Request.Content;
                string userJson = httpContent.ReadAsStringAsync().Result;
                bindingContext.Model = JsonConvert.DeserializeObject(userJson, bindingContext.ModelType, _settings);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public class MemoryBankIds
    {
        //Holds memory bank/Ids information
        public List<Dictionary<string, string>> memoryBankIds;
    }

    public class ResponseObject
    {
        //Holds response object information
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string memoryBankIds {get;set;}
    }
}
