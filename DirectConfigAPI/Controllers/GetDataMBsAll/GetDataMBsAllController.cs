using Common;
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

namespace DirectConfigAPI.Controllers.GetDataMBsAll
{
    //Controller for peripheral GET memory banks data
    /// <summary>
    /// This is a controller class for both GETing data for individually specific memory banks. This is a part of RESTful API of Direct Config API.
    /// Validations of protocols is required here in order to specify peripheral protocol. Validation of supported memory banks and peripheral types is happening
    /// in underlying layers.
    /// </summary>
    [RoutePrefix("device/v1")]
    public class GetDataMBsAllController : ApiController
    {
        // Field members
        private string _message;

        /// <summary>
        /// GET all memory banks of AES encrypted device.
        /// </summary>
        [HttpPost]
        [Route("{protocol}/{reader}/{deviceNfcId}/memorybanks")]
        public IHttpActionResult GetDataMBsAll(string protocol, string reader, string deviceNfcId, [FromBody] MemoryBankIds givenBankIds)
        {
            // Split the reader string into a list of peripheral IDs
            List<string> peripheralIdlist = reader.Split(',').ToList();
            // Declared before assignment because it is later replaced by the list filtered down to
            // the requested peripherals.
            IEnumerable<IPeripheralProperty> peripheralTypes;
            // Validate protocol
            if (string.IsNullOrEmpty(protocol))
            {
                _message = "Protocol is not specified!";
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, _message));
            }
            // Validate peripheral id and deviceNfcId
            if (string.IsNullOrEmpty(reader) || reader.Length <= 6)
            {
                //peripheralId is missing or empty
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            // Here the NFC id is checked before connected peripherals. The update method below
            // does it the other way round, so the same bad request can get a different code.
            if(string.IsNullOrEmpty(deviceNfcId))
            {
                //deviceNfcId is missing or empty
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.2", "Bad request", "Device NFC id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            // Validate memory bank Ids
            if(givenBankIds?.memoryBankIds == null || givenBankIds.memoryBankIds.Count == 0)
            {
                //memory bank IDs are missing or empty
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.3", "Bad request", "Memory bank id(s) missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            // Each entry is read through its "memoryBankId" key. The resulting strings are passed
            // on unvalidated apart from the check below.
            List<string> givenBankIdList = givenBankIds.memoryBankIds.Select(memoryBankId => memoryBankId["memoryBankId"]).ToList();
            // Handle the case where memory bank is received in an unsual array format. E.g ["String1","String2"] instead of string1,stirng2
            // After binding, memoryBankIds will be an array of 1 element with empty string -> [""]
            // Here we need to handle this case and throw proper error
            if(givenBankIdList.Count == 1 && givenBankIdList[0].Equals(""))
            {
                //memory bank IDs are missing or empty
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.3", "Bad request", "Memory bank id(s) missing");
                // Only a list holding exactly one empty string is caught. ["", "0-1"] passes on to
                // the device layer.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            // Get all supported peripherals
            PeripheralProperties peripheralProperties = new PeripheralProperties(protocol);
            peripheralTypes = peripheralProperties.GetPeripheralTypes(true);
            if (peripheralTypes == null)
            {
                //No peripherals are connected
                StatusCode errorResponse = new MessageCode().GetStatusCode("412.1", "Precondition failed", "Peripheral not connected");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.PreconditionFailed, errorResponse));
            }
            
            // Filter the list of supported peripheral, based on the peripheral id in the request
            peripheralTypes = peripheralTypes.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();

            // Get memory bank data
            IDeviceAesProperty data = new DeviceCollection().GetDataMemoryBanks(peripheralTypes, deviceNfcId.Trim(), givenBankIdList);

            // Handling the combinations
            if (data == null)
            {
                //device not found
                StatusCode errorResponse = new MessageCode().GetStatusCode("404.2", "Not found", "Device not found");
                // A null result means the device was not found. Invalid NFC ids come back as a
                // non-null object carrying the sentinel name checked next.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, errorResponse));
            }
            // if device id is not in correct format
            if (data.deviceName == "Device NFC id invalid")
            {
                //device NFC id invalid
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.9", "Bad request", "Device NFC id invalid");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            // Only an empty list maps to 405. A null list passes this check and reaches the sort
            // below.
            if (data.properties != null && !data.properties.Any())
            {
                // memory bank not supported
                StatusCode errorResponse = new MessageCode().GetStatusCode("405", "Method not allowed", "Memory bank not supported");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.MethodNotAllowed, errorResponse));
            }

            // Sort all memory banks accoriding to the following, to ensure the generated JSON is ordered
            // Sort by: Decimal value of memory bank ID (int "0" of MemoryBankId "0-1") -> Address (int "1" of MemoryBankId "0-1")
            data.properties = data.properties.OrderBy(x => int.Parse(x.memoryBankId.Split('-')[0])).ThenBy(x => x.memoryBankId.Split('-')[1]);

            // returned device 
            return Ok(data);
        }
        /// <summary>
        /// Update all memory banks of AES encrypted device.
        /// </summary>
        [HttpPut]
        [Route("{protocol}/{reader}/{deviceNfcId}/memorybanks")]
        public IHttpActionResult UpdateMemoryBanksAll(string protocol, string reader, string deviceNfcId, [ModelBinder(typeof(JsonModelBinder))]NfcDeviceAesPropertyForWrite deviceProperties)
        {
            // Split the reader string into a list of peripheral IDs
            List<string> peripheralIdlist = reader.Split(',').ToList();
            //Validate protocol
            if (string.IsNullOrEmpty(protocol))
            {
                _message = "Protocol is not specified!";
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, _message));
            }
            // Validate peripheral id & deviceNfcId
            if (string.IsNullOrEmpty(reader) || reader.Length <= 6)
            {
                // peripheralId is missing or empty
                var errorResponse = new MessageCode().GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                // A reader value of six characters or fewer counts as a missing peripheral id.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }

            // Get all supported peripherals
            var peripheralProperties = new PeripheralProperties(protocol);
            var peripheralTypes = peripheralProperties.GetPeripheralTypes(true);
            // Peripherals are checked before the NFC id here, so with nothing connected, a missing
            // NFC id still yields 412.1.
            if (peripheralTypes == null)
            {
                //No peripherals are connected
                var errorResponse = new MessageCode().GetStatusCode("412.1", "Precondition failed", "Peripheral not connected");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.PreconditionFailed, errorResponse));
            }
            if (string.IsNullOrEmpty(deviceNfcId))
            {
                //deviceNfcId is missing or empty
                var errorResponse = new MessageCode().GetStatusCode("400.2", "Bad request", "Device NFC id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            // Unlike UpdateMemoryBankById, an empty property list here is answered with 400
            // "Request not supported" rather than 400.3.
            if (deviceProperties == null || deviceProperties.properties == null || deviceProperties.properties.Count() == 0)
            {
                // Binder failed to initialize
                var errorResponse = new MessageCode().GetStatusCode("400", "Bad request", "Request not supported");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            if (string.IsNullOrEmpty(deviceProperties.deviceName))
            {
                //deviceName is missing or empty
                var errorResponse = new MessageCode().GetStatusCode("400.4", "Bad request", "Device name missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            if (string.IsNullOrEmpty(deviceProperties.device12nc))
            {
                //device12nc is missing or empty
                var errorResponse = new MessageCode().GetStatusCode("400.5", "Bad request", "Device 12NC missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            if (string.IsNullOrEmpty(deviceProperties.deviceSwVersion))
            {
                //deviceSwVersion is missing or empty
                var errorResponse = new MessageCode().GetStatusCode("400.6", "Bad request", "Device SW version missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            // 400.10 covers the envelope fields (iv, metadata, configurationID). 400.11 covers the
            // memory bank entries.
            if(string.IsNullOrEmpty(deviceProperties.iv))
            {
                //iv is missing or empty
                var errorResponse = new MessageCode().GetStatusCode("400.10", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            if (deviceProperties.metadata == null)
            {
                //metadata section not available 
                var errorResponse = new MessageCode().GetStatusCode("400.10", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            if (string.IsNullOrEmpty(deviceProperties.metadata.configurationID))
            {
                //configurationId is missing or empty
                var errorResponse = new MessageCode().GetStatusCode("400.10", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            // Only the first entry's ciphertext is checked here. Later entries are left to the
            // device layer, whose "Payload missing" answer maps to 400.7 below.
            if (string.IsNullOrEmpty(deviceProperties.properties.FirstOrDefault().ciphertext))
            {
                //ciphertext is missing or empty
                var errorResponse = new MessageCode().GetStatusCode("400.11", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }

            // Filter the list of supported peripheral, based on the peripheral id in the request
            peripheralTypes = peripheralTypes.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();

            //Update memory banks
            var deviceResponse = new DeviceCollection().UpdateMemoryBanksAll(peripheralTypes, deviceNfcId.Trim(), deviceProperties);

            // Handling the combinations
            if (deviceResponse.IsSuccess)
            {
                // memorybankIds lists the banks that were not written. The body then reports 206,
                // but Ok sends HTTP status 200.
                if (deviceResponse.memorybankIds.Count() > 0)
                {
                    StatusCodeMBAll response = new MessageCode().GetStatusCodeMBAll("206", "Partial content", "Not all memory bank(s) updated", deviceResponse.memorybankIds);
                    return Ok(response);
                }
                // On full success, the device layer's message becomes the status text.
                StatusCode response1 = new MessageCode().GetStatusCode("200", deviceResponse.Message, "Request succeeded");
                return Ok(response1);
            }

            // A null message means the device was not found. All other failure messages are
            // matched by exact text.
            if (deviceResponse.Message == null)
            {
                //device not found
                StatusCode errorResponse = new MessageCode().GetStatusCode("404.2", "Not found", "Device not found");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, errorResponse));
            }
            if (deviceResponse.Message == "Method not allowed")
            {
                // memory bank not supported
                StatusCode errorResponse = new MessageCode().GetStatusCode("405", deviceResponse.Message, "Memory bank not supported");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.MethodNotAllowed, errorResponse));
            }
            if (deviceResponse.Message == "Device NFC id invalid")
            {
                //device NFC id invalid
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.9", "Bad request", deviceResponse.Message);
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            // These texts must stay identical to the device layer's answers. "Memory bank id(s)
            // missing" and "Device info invalid" also appear in ResourceStrings.
            if (deviceResponse.Message == "Memory bank id(s) missing")
            {
                //memory bank IDs are missing or empty
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.3", "Bad request", "Memory bank id(s) missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            if (deviceResponse.Message == "Payload missing")
            {
                //ciphertext missing
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.7", "Bad request", deviceResponse.Message);
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            if (deviceResponse.Message == "Payload size invalid")
            {
                //ciphertext incorrect size
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.8", "Bad request", deviceResponse.Message);
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            if (deviceResponse.Message == "Device info invalid")
            {
                // device name or sw Version not correct
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.12", "Bad request", "Device 12NC, name or SW version not correct");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            if (deviceResponse.Message == "400.10 Malformed input data")
            {
                // metadata section not available or configuration id not available or ciphertext not available
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.10", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            if (deviceResponse.Message == "400.11 Malformed input data")
            {
                //ciphertext not available
                StatusCode errorResponse = new MessageCode().GetStatusCode("400.11", "Bad request", "Malformed input data");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorResponse));
            }
            // Any failure message not matched above ends up here as a 500.
            StatusCode response2 = new MessageCode().GetStatusCode("500", "Server error", "Error occurred during execution");
            throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.InternalServerError, response2));
        }
    }
}
