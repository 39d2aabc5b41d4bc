/*
 * Returns the memory banks reported as corrupt for one device, addressed by protocol, peripheral
 * id list and device NFC id under device/v1. Each part of the URL is checked in turn, and the
 * requested ids are matched against the peripherals that PeripheralProperties reports.
 * DeviceCollection.GetCorruptMemoryBanksList then builds the result, which is sorted by memory
 * bank id and returned as 200 OK; each failure throws a MessageCode status.
 */
using Common;
using DeviceLayer;
using DirectConfigAPI.ResponseHandler;
using DirectConfigAPI.ResponseHandler.Utilities;
using ReaderCommunication.ReaderInterop;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace DirectConfigAPI.Controllers.GetCorruptedMBsList
{
    [RoutePrefix("device/v1")]
    public class GetCorruptedMBsListController : ApiController
    {
        string _message;
        /// <summary>
        /// Created with the controller and used by its single action.
        /// </summary>
        private readonly DeviceCollection deviceCollection = new DeviceCollection();
        #region GetCorruptedMemoryBanksList HTTP Call
        /// <summary>
        /// GetCorruptedMBsList HTTP call
        /// </summary>
        /// <returns> Corrupted memory bank list </returns>
        [HttpGet]
        [Route("{protocol}/{reader}/{deviceNfcId}/memorybanks/corrupt")]
        public IHttpActionResult GetCorruptedMBsList(string protocol, string reader, string deviceNfcId)
        {
            var peripheralIdlist =  reader.Split(',').ToList();
            if (string.IsNullOrEmpty(protocol))
            {
                _message = "Protocol is not specified!";
                
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, _message));
            }
           
                //Check Precondition
                if (string.IsNullOrEmpty(reader) || reader.Length <= 6)
                {
                    MessageCode errorData = new MessageCode();
                    StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
                }

                // Only an empty device NFC id is caught here. Whether the id is valid is reported
                // by DeviceCollection through the deviceName marker checked below.
                if (string.IsNullOrEmpty(deviceNfcId))
                {
                    MessageCode errorData = new MessageCode();
                    StatusCode errorCode = errorData.GetStatusCode("400.2", "Bad request", "Device NFC id missing");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
                }

                var pobj = new PeripheralProperties(protocol);
                var peripheraldetails = pobj.GetPeripheralTypes(true);
                if (peripheraldetails == null)
                {
                    MessageCode errorData = new MessageCode();
                    StatusCode errorCode = errorData.GetStatusCode("412.1", "Precondition failed", "Peripheral not connected");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.PreconditionFailed, errorCode));

                }
                // Exact, case-sensitive id match, the same as in GetDevicesController.
                var validperipheral = peripheraldetails.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();

               
                var memoryBanks = deviceCollection.GetCorruptMemoryBanksList(validperipheral, deviceNfcId);
                if (memoryBanks == null)
                {
                    MessageCode errorData = new MessageCode();
                    StatusCode errorCode = errorData.GetStatusCode("404.2", "Not found", "Device not found");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, errorCode));
                }
                // A deviceName of "Device NFC id invalid" turns the result into 400.9 instead of a
                // list.
                if (memoryBanks.deviceName == "Device NFC id invalid")
                {
                    MessageCode errorData = new MessageCode();
                    StatusCode errorCode = errorData.GetStatusCode("400.9", "Bad request", "Device NFC id invalid");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
                }
                // Orders by the integer before the first '-', then by the text between that '-'
                // and any next one, so "10-A", "2-B", "2-A" become "2-A", "2-B", "10-A". Each id
                // needs a '-' and an integer prefix, or int.Parse or the [1] index throws. OrderBy
                // is deferred, so the sorting and parsing run when the response is serialized.
                memoryBanks.memoryBanks = memoryBanks.memoryBanks.OrderBy(x => int.Parse(x.memoryBankId.Split('-')[0])).ThenBy(x => x.memoryBankId.Split('-')[1]);
                return Ok(memoryBanks);
          
        }

        #endregion
    }
}
