/*
 * Lists the devices seen through one or more connected peripherals under peripheral/v1. A request
 * names the protocol and a comma-separated list of peripheral ids. The ids are matched against the
 * peripherals that PeripheralProperties reports, and the matches go to
 * DeviceCollection.GetDeviceInventories, whose result is returned as 200 OK. A failed step throws
 * HttpResponseException: 400.1 for a short or unknown peripheral id, 412.1 when no peripherals are
 * reported, 404.2 for no devices and 404.1 for the peripheral-not-found marker. The two GetDevices
 * overloads run the same steps and differ only in the refresh value they pass on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Common;
using DeviceLayer;
using DirectConfigAPI.ResponseHandler;
using DirectConfigAPI.ResponseHandler.Utilities;
using NfcEepromFlashTool;
using ReaderCommunication.ReaderInterop;

namespace DirectConfigAPI.Controllers.Driver
{
    [RoutePrefix("peripheral/v1")]
    public class GetDevicesController : ApiController
    {
        #region
        public INFCReader NFCReader;
        public NFCContentReader Nfctool;
        /// <summary>
        /// Holds the text of the error being raised; it is set just before each throw that uses it.
        /// </summary>
        string _message;
        #endregion
        #region GetDevices HTTP Call
        /// <summary>
        /// GetDevices HTTP call
        /// </summary>
        /// <returns> List of Devices </returns>
        [Route("{protocol}/{reader}/devices")]
        public IHttpActionResult GetDevices(string protocol, string reader)
        {
            // Splits before the precondition checks. "P1,P2" becomes ["P1","P2"], and the list is
            // used only after the peripheral types are known.
            List<string> peripheralIdlist =  reader.Split(',').ToList();
            // An empty protocol is reported with CreateErrorResponse, which sends a plain error
            // body rather than the MessageCode StatusCode body used for the other failures.
            if (string.IsNullOrEmpty(protocol))
            {
                _message = "Protocol is not specified";
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, _message));
            }
          
                //Check Precondition
                if (string.IsNullOrEmpty(reader) || reader.Length <= 6)
                {
                    // The length test applies to the whole segment, commas included: a 6-character
                    // value such as "ABC123" is rejected with 400.1, while "ABC1234" goes on to
                    // the lookup.
                    MessageCode errorData = new MessageCode();
                    StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));

                }
                PeripheralProperties pobj = new PeripheralProperties(protocol);
                var peripheraldetails = pobj.GetPeripheralTypes(true);
                // Null here means no peripherals are reported for the protocol, which counts as a
                // failed precondition (412.1) rather than a bad request.
                if (peripheraldetails == null)
                {
                     _message = "Peripheral not connected";
                    MessageCode errorData = new MessageCode();
                    StatusCode errorCode = errorData.GetStatusCode("412.1", "Precondition failed", _message);
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.PreconditionFailed, errorCode));

                }
                // Matches requested ids exactly against the reported peripheralId values and drops
                // unknown ids, so "A,X" with only A connected proceeds with A alone.
                var validperipheral = peripheraldetails.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();
               
                // The request fails as 400.1 only when none of the requested ids matched.
                if (validperipheral.Count() == 0)
                {
                    MessageCode errorData = new MessageCode();
                    StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));

                }
                DeviceCollection devicecollection = new DeviceCollection();
                // Passes string.Empty as the refresh argument, which is the only difference from
                // the overload below.
                var devices = devicecollection.GetDeviceInventories(validperipheral, protocol, string.Empty);
                // An empty inventory gives 404.2. Once this check passes, the list is non-null and
                // non-empty, so FirstOrDefault below always yields an element.
                if (devices == null || devices.Count() == 0)
                {
                    _message = "Device not found";
                    MessageCode errorData = new MessageCode();
                    StatusCode errorCode = errorData.GetStatusCode("404.2", "Not found", _message);

                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, errorCode));
                }
                // A first entry whose deviceNfcId equals "Peripheral not found" is turned into
                // 404.1 instead of being returned as a device.
                if (devices.FirstOrDefault().deviceNfcId == "Peripheral not found")
                {
                    _message = "Peripheral not found";
                    MessageCode errorData = new MessageCode();
                    StatusCode errorCode = errorData.GetStatusCode("404.1", "Not found", _message);
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, errorCode));
                }

                return Ok(devices);

           
        }

        /// <summary>
        /// Uses the same route as above with an extra refresh parameter. refresh is not in the
        /// template, so Web API binds it from the query string, e.g. ?refresh=true.
        /// </summary>
        [Route("{protocol}/{reader}/devices")]
        public IHttpActionResult GetDevices(string protocol, string reader, string refresh)
        {
            List<string> peripheralIdlist = reader.Split(',').ToList();
            if (string.IsNullOrEmpty(protocol))
            {
                _message = "Protocol is not specified";
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, _message));
            }

            //Check Precondition
            if (string.IsNullOrEmpty(reader) || reader.Length <= 6)
            {
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));

            }
            PeripheralProperties pobj = new PeripheralProperties(protocol);
            var peripheraldetails = pobj.GetPeripheralTypes(true);
            if (peripheraldetails == null)
            {
                _message = "Peripheral not connected";
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("412.1", "Precondition failed", _message);
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.PreconditionFailed, errorCode));

            }
            var validperipheral = peripheraldetails.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();

            if (validperipheral.Count() == 0)
            {
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));

            }
            DeviceCollection devicecollection = new DeviceCollection();
            // Passes the caller's refresh value through unchanged; every other step matches the
            // overload above.
            var devices = devicecollection.GetDeviceInventories(validperipheral, protocol, refresh);
            if (devices == null || devices.Count() == 0)
            {
                _message = "Device not found";
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("404.2", "Not found", _message);

                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, errorCode));
            }
            if (devices.FirstOrDefault().deviceNfcId == "Peripheral not found")
            {
                _message = "Peripheral not found";
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("404.1", "Not found", _message);
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, errorCode));
            }

            return Ok(devices);
        }
        /// <summary>
        /// With no reader segment, the local reader is always empty, so this action always answers
        /// 400.1.
        /// </summary>
        [Route("{protocol}/devices")]
        public IHttpActionResult GetDevicesWithoutReader(string protocol)
        {
            string reader = string.Empty;
            if (string.IsNullOrEmpty(reader))
            {
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }
            return null;
        }
        #endregion
    }
}
