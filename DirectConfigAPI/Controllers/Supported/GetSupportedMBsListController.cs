/*
 * Returns memory bank metadata for one device, where the reader route value is a comma-separated
 * list of peripheral ids. After checking the route values, it loads every peripheral type for the
 * protocol and keeps those whose id appears in the list. It then asks DeviceCollection for the
 * device's memory banks through them. Failures map to MessageCode bodies: 400.1 or 400.2 for
 * missing ids, 412.1 when no peripherals come back, 404.2 for no device and 400.9 for an invalid
 * NFC id.
 */
using DeviceLayer;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using DirectConfigAPI.ResponseHandler;
using Common;

namespace DirectConfigAPI.Controllers.Supported
{
    [RoutePrefix("device/v1")]
    public class GetSupportedMBsListController : ApiController
    {
        private string _message;

        [HttpGet]
        [Route("{protocol}/{reader}/{deviceNfcId}/memorybanks/metadata")]
        public IHttpActionResult GetSupportedMBList(string protocol, string reader, string deviceNfcId)
        {
            var peripheralIdlist = reader.Split(',').ToList<string>();
            if (string.IsNullOrEmpty(protocol))
            {
                _message = "Protocol is not specified!";
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, _message));
            }
            // Six characters or fewer count as missing: "abc123" is rejected, while "abc1234"
            // passes.
            if (string.IsNullOrEmpty(reader) || reader.Length <= 6)
            {
                var missingmsg = new MessageCode().GetStatusCode("400.1", "Bad request","Peripheral id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, missingmsg));
            }
            // Passing true includes unsupported types, so they can still match the requested ids.
            var supportedperipherals=new ReaderCommunication.ReaderInterop.PeripheralProperties(protocol).GetPeripheralTypes(true);
            if (supportedperipherals == null)
            {
                _message = "Peripheral not connected!";
                var peripheralinvalid = new MessageCode().GetStatusCode("412.1", "Precondition failed", _message);
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.PreconditionFailed, peripheralinvalid));
            }
            if (string.IsNullOrEmpty(deviceNfcId))
            {
                var missingmsg = new MessageCode().GetStatusCode("400.2", "Bad request",  "Device NFC id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, missingmsg));
            }
            // Ids are matched exactly, without trimming. Ids that match no peripheral are dropped,
            // so the list may end up empty.
            var supportedPeripherals = supportedperipherals.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();
            var info = new DeviceCollection().GetSupportedMemoryBanksList(supportedPeripherals, deviceNfcId);
            if (info == null)
            {
                var notfoundmsg = new MessageCode().GetStatusCode("404.2", "Not found", "Device not found");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, notfoundmsg));

            }
            // DeviceCollection reports an invalid NFC id through this deviceName text rather than
            // null, so this comparison must match that text exactly.
            if (info.deviceName == "Device NFC id invalid")
            {
                var invalidmsg = new MessageCode().GetStatusCode("400.9", "Bad request",  "Device NFC id invalid");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, invalidmsg));
            }            
            // Each memoryBankId must look like "<number>-<suffix>", so "10-a", "2-b", "2-a" sort
            // to "2-a", "2-b", "10-a". An id without a dash, or with a non-numeric prefix, throws.
            // Because OrderBy is deferred, that happens only when the response is serialized.
            info.memoryBanks = info.memoryBanks.OrderBy(x=> int.Parse(x.memoryBankId.Split('-')[0])).ThenBy(x => x.memoryBankId.Split('-')[1]);
            return Ok(info);
        }

    }
}
