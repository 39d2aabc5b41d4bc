/*
 * Serves two HTTP endpoints under device/v1 that read and write NFC device memory banks through
 * reader peripherals. Both actions follow the same path. They check the route values, ask
 * PeripheralProperties for the peripherals available for the protocol, keep those whose
 * peripheralId appears in the comma-separated reader segment, and pass them to DeviceCollection. A
 * failed check throws an HttpResponseException, mostly with a StatusCode body from MessageCode
 * whose code string, such as "400.3", refines the HTTP status. The read action sorts the returned
 * memory banks before answering, and the write action maps DeviceCollection's result message onto
 * a status, with 500 as the fallback.
 */
using DeviceLayer;
using DirectConfigAPI.ResponseHandler;
using DirectConfigAPI.ResponseHandler.Utilities;
using ReaderCommunication.ReaderInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Utilities = DirectConfigAPI.ResponseHandler.Utilities;

namespace DirectConfigAPI.Controllers.GetData
{
    /// <summary>
    /// Both actions share the same template under this prefix, so GET reads and PUT writes one
    /// resource path: protocol, reader, device NFC id, then memory bank id.
    /// </summary>
    [RoutePrefix("device/v1")]
    public class GetDataMBsByIDController : ApiController
    {
        /// <summary>
        /// Holds the error text for the protocol and peripheral-connection failures; each action
        /// sets it just before reading it, so no value is carried from one request to the next.
        /// </summary>
        private string _message;

        /// <summary>
        /// Reads the memory bank data of one device; the order of the checks below decides which
        /// error a client sees when several inputs are wrong, for example a missing protocol is
        /// reported before a short reader id.
        /// </summary>
        [HttpGet]
        [Route("{protocol}/{reader}/{deviceNfcId}/memorybank/{memoryBankId}")]
        public IHttpActionResult GetDataMBsByID(string protocol, string reader, string deviceNfcId, string memoryBankId)
        {
            // The reader segment can name several peripherals separated by commas, so
            // "A1B2C3D4,E5F6A7B8" yields two ids that are matched against the connected
            // peripherals further down.
            List<string> peripheralIdlist = reader.Split(',').ToList();
            if (string.IsNullOrEmpty(protocol))
            {
                _message = "Protocol is not specified!";
                // Unlike the later checks, this one answers through CreateErrorResponse with a
                // plain message instead of a StatusCode body.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, _message));
            }

            //Peripheral input null
            if (string.IsNullOrEmpty(reader) || reader.Length <= 6)
            {
                // A reader value of six characters or fewer counts as missing, so "ABC123" is
                // rejected with 400.1 while a seven-character id passes.
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            //Call to get peripheral
            var peripheral = new ReaderCommunication.ReaderInterop.PeripheralProperties(protocol).GetPeripheralTypes(true);

            // A null list means no peripheral could be queried for this protocol; this is reported
            // as 412.1 before the device and memory bank inputs are checked.
            if (peripheral == null)
            {
                _message = "Peripheral not connected!";
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("412.1", "Precondition failed", _message);
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.PreconditionFailed, errorCode));
            }

            //DeviceNfcId is null
            if (string.IsNullOrEmpty(deviceNfcId))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.2", "Bad request", "Device NFC id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // The bank id must be present, must not be the word "null" in any letter case, and
            // must be longer than two characters; "1-2" passes, while "12" fails with 400.3.
            if (string.IsNullOrEmpty(memoryBankId) || (memoryBankId.ToLower() == "null" || memoryBankId.Count() <= 2))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.3", "Bad request", "Memory bank id(s) missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // Keeps only the connected peripherals whose peripheralId exactly matches a requested
            // id; unknown ids drop out silently, and the list is empty when none match.
            var peripheralId = peripheral.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();
            // Trim strips surrounding whitespace from the NFC id before the lookup, while
            // memoryBankId is passed on as received.
            var deviceProperties = new DeviceCollection().GetDataMBbyID(peripheralId, deviceNfcId.Trim(), memoryBankId);
            if (deviceProperties == null)
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("404.2", "Not found", "Device not found");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, errorCode));
            }

            // An invalid NFC id is signalled by this text in deviceName rather than by a null
            // result, so this comparison has to stay in step with the value DeviceCollection
            // writes.
            if (deviceProperties.deviceName == "Device NFC id invalid")
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.9", "Bad request", "Device NFC id invalid");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // A device found without properties means the requested bank is not supported, so the
            // answer is 405 instead of 404.
            if (deviceProperties.properties == null)
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("405", "Method not allowed", "Memory bank not supported");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.MethodNotAllowed, errorCode));
            }

            // Sorts on the numeric part before the first dash, then on the text after it, so
            // "10-1", "2-3", "2-1" become "2-1", "2-3", "10-1"; plain string sorting would put
            // "10-1" first.
            deviceProperties.properties = deviceProperties.properties.OrderBy(x => int.Parse(x.memoryBankId.Split('-')[0])).ThenBy(x => x.memoryBankId.Split('-')[1]);
            return Ok(deviceProperties);
        }

        /// <summary>
        /// Writes one memory bank from a JSON body bound by JsonModelBinder; the route values are
        /// checked first, then the body fields, and finally the body's bank id is compared with the
        /// route.
        /// </summary>
        [HttpPut]
        [Route("{protocol}/{reader}/{deviceNfcId}/memorybank/{memoryBankId}")]
        public IHttpActionResult UpdateMemoryBankById(string protocol, string reader, string deviceNfcId, string memoryBankId, [ModelBinder(typeof(JsonModelBinder))] NfcDeviceAesPropertyForWrite deviceProperties)
        {
            List<string> peripheralIdlist = reader.Split(',').ToList();
            if (string.IsNullOrEmpty(protocol))
            {
                _message = "Protocol is not specified!";
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, _message));
            }

            //Peripheral input null
            if (string.IsNullOrEmpty(reader) || reader.Length <= 6)
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            //Call to get peripheral
            var peripheral = new PeripheralProperties(protocol).GetPeripheralTypes(true);

            if (peripheral == null)
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("412.1", "Precondition failed", "Peripheral not connected");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.PreconditionFailed, errorCode));
            }
            //DeviceNfcId is null
            if (string.IsNullOrEmpty(deviceNfcId))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.2", "Bad request", "Device NFC id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // Only emptiness is checked here, unlike the GET action; a short id or the word "null"
            // gets through and is caught only by the comparison with the body further down.
            if (string.IsNullOrEmpty(memoryBankId))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.3", "Bad request", "Memory bank id(s) missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // A missing body or a missing properties collection gives a plain 400 with "Request
            // not supported".
            if (deviceProperties == null || deviceProperties.properties == null)
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400", "Bad request", "Request not supported");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // An empty properties collection is reported the same way as a missing memory bank id
            // in the route, with 400.3.
            if (deviceProperties.properties.Count() == 0)
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.3", "Bad request", "Memory bank id(s) missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // Device name, 12NC and SW version must each be non-empty and are checked in that
            // order with 400.4, 400.5 and 400.6; DeviceCollection can still reject their values
            // later as 400.12.
            if (string.IsNullOrEmpty(deviceProperties.deviceName))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.4", "Bad request", "Device name missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            if (string.IsNullOrEmpty(deviceProperties.device12nc))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.5", "Bad request", "Device 12NC missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            if (string.IsNullOrEmpty(deviceProperties.deviceSwVersion))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.6", "Bad request", "Device SW version missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // The initialisation vector, the metadata object and its configurationID are all
            // request-level fields, and a gap in any of them gives the same 400.10 answer.
            if (string.IsNullOrEmpty(deviceProperties.iv))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.10", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }
            if (deviceProperties.metadata == null)
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.10", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }
            if (string.IsNullOrEmpty(deviceProperties.metadata.configurationID))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.10", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // From here on only the first property is inspected; its ciphertext must be present,
            // otherwise the content-level code 400.11 is returned.
            if (string.IsNullOrEmpty(deviceProperties.properties.FirstOrDefault().ciphertext))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.11", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // A memoryBankVersion supplied by the client is rejected as 400.11, so writes must
            // leave that field empty.
            if (!string.IsNullOrEmpty(deviceProperties.properties.FirstOrDefault().memoryBankVersion))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.11", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            if (string.IsNullOrEmpty(deviceProperties.properties.FirstOrDefault().memoryBankId))
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.3", "Bad request", "Memory bank id(s) missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // The comparison is exact and case-sensitive, so a route id of "1-2" with "1-02" in
            // the body fails with "Memory bank id mismatch".
            if (memoryBankId != deviceProperties.properties.FirstOrDefault().memoryBankId)
            {
                Utilities.StatusCode errorCode = new MessageCode().GetStatusCode("400.3", "Bad request", "Memory bank id mismatch");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }

            // Uses the same exact-match filter as the GET action before the write is attempted.
            var peripheralId = peripheral.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();
            //Call update device memory by id method
            var response = new DeviceCollection().UpdateMbById(peripheralId, deviceNfcId.Trim(), memoryBankId, deviceProperties);
            // On success the reply is 200, and the service message goes into the second field of
            // the StatusCode.
            if (response.IsSuccess)
            {
                Utilities.StatusCode statuscode = new MessageCode().GetStatusCode("200", response.Message, "Request succeeded");
                return Ok(statuscode);
            }
            else
            {
                // A null message from a failed write means the device was not found; each other
                // recognised message maps to its own status in the branches below.
                if (response.Message == null)
                {
                    Utilities.StatusCode statusCode = new MessageCode().GetStatusCode("404.2", "Not found", "Device not found");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, statusCode));
                }
                else if (response.Message == "Not modified")
                {
                    Utilities.StatusCode statusCode = new MessageCode().GetStatusCode("304", response.Message, "Memory bank not updated");
                    // The 304 answer is raised as an exception, like the errors, so the caller
                    // gets NotModified with the StatusCode body instead of a 200.
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotModified, statusCode));
                }
                else if (response.Message == "Method not allowed")
                {
                    Utilities.StatusCode statusCode = new MessageCode().GetStatusCode("405", response.Message, "Memory bank not supported");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.MethodNotAllowed, statusCode));
                }
                else if (response.Message == "Device NFC id invalid")
                {
                    Utilities.StatusCode statusCode = new MessageCode().GetStatusCode("400.9", "Bad request", response.Message );
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, statusCode));
                }
                else if (response.Message == "Payload size invalid")
                {
                    Utilities.StatusCode statusCode = new MessageCode().GetStatusCode("400.8", "Bad request", response.Message);
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, statusCode));
                }
                else if (response.Message == "Device info invalid")
                {
                    Utilities.StatusCode statusCode = new MessageCode().GetStatusCode("400.12", "Bad request", "Device 12NC, name or SW version not correct");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, statusCode));
                }
                else if (response.Message == "400.10 Malformed input data")
                {
                    Utilities.StatusCode statusCode = new MessageCode().GetStatusCode("400.10", "Bad request", "Malformed input data");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, statusCode));
                }
                else if (response.Message == "400.11 Malformed input data")
                {
                    Utilities.StatusCode statusCode = new MessageCode().GetStatusCode("400.11", "Bad request", "Malformed input data");
                    throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, statusCode));
                }
            };
            // A failed write whose message matches none of the branches above ends up here and is
            // answered as a 500.
            Utilities.StatusCode error = new MessageCode().GetStatusCode("500", "Server error", "Error occurred during execution");
            throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.InternalServerError, error));
        }
    }
}
