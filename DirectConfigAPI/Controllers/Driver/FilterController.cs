/*
 * Answers memory-bank requests under device/v1 whose URL is missing a segment, and always rejects
 * them with a 400 response built by MessageCode.GetStatusCode. The actions that receive a
 * comma-separated peripheral list check it against the peripherals that PeripheralProperties
 * reports for the protocol. That check only decides which error is sent: a known peripheral means
 * the device NFC id segment is absent (400.2), and no known peripheral means the peripheral id is
 * treated as missing (400.1). Actions whose routes drop the reader, device id or memory bank id
 * send a fixed code and never consult the reader layer. No action here returns a success result.
 */
using Common;
using DeviceLayer;
using DirectConfigAPI.ResponseHandler;
using NfcEepromFlashTool;
using ReaderCommunication.ReaderInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using DirectConfigAPI.ResponseHandler.Utilities;

namespace DirectConfigAPI.Controllers.Driver
{
    /// <summary>
    /// Shares device/v1 with GetCorruptedMBsListController. For example,
    /// {protocol}/{filterdata}/memorybanks/corrupt is that controller's corrupt route with the
    /// device NFC id segment removed, so a URL one segment short lands here.
    /// </summary>
    [RoutePrefix("device/v1")]
    public class FilterController : ApiController
    {
        #region
        public INFCReader NFCReader;
        public NFCContentReader Nfctool;
        string _message;
        #endregion

        #region GetFilterMBsList HTTP Call
        /// <summary>
        /// GetFilterMBsList HTTP call
        /// </summary>
        /// <returns> Filter memory bank list </returns>
        [HttpGet]
        [Route("{protocol}/{filterdata}/memorybanks")]
        [Route("{protocol}/{filterdata}/memorybank/{memoryBankId}")]
        [Route("{protocol}/{filterdata}/memorybanks/corrupt")]
        [Route("{protocol}/{filterdata}/memorybanks/metadata")]
        public IHttpActionResult GetFilterMBsList(string protocol, string filterdata)
        {
            // filterdata stands where the reader segment would be. "A,B" gives ["A","B"], and a
            // value with no comma gives a one-item list.
            List<string> peripheralIdlist = filterdata.Split(',').ToList();
            IEnumerable<IPeripheralProperty> validperipheral = null;
            PeripheralProperties pobj = new PeripheralProperties(protocol);
            // A null result leaves validperipheral null, which falls through to the 400.1 branch.
            var peripheraldetails = pobj.GetPeripheralTypes(true);
            if (peripheraldetails != null)
            {
                // Keeps only the reported peripherals whose peripheralId exactly equals one of the
                // requested ids; string == is an ordinal, case-sensitive comparison.
                validperipheral = peripheraldetails.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();
            }
            // A match means the peripheral part of the URL was valid, so the missing piece must be
            // the device NFC id. With peripheral A connected, protocol/A/memorybanks gives 400.2;
            // with A unknown it gives 400.1.
            if (validperipheral != null && validperipheral.Count() > 0)
            {
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("400.2", "Bad request", "Device NFC id missing");
                // HttpResponseException makes Web API send the prebuilt response as it is, so no
                // IHttpActionResult is ever returned from this method.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }
            else
            {
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }
        }
        #endregion

        #region GetFilterMBsList HTTP Call

        /// <summary>
        /// Matches a URL that ends in memorybank/ with no id after it. reader and deviceNfcId are
        /// bound but not examined, and the reply is always 400.3.
        /// </summary>
        [HttpGet]
        [Route("{protocol}/{reader}/{deviceNfcId}/memorybank/")]
        public IHttpActionResult GetMBsWithOutId(string protocol, string reader, string deviceNfcId)
        {
            MessageCode errorData = new MessageCode();
            StatusCode errorCode = errorData.GetStatusCode("400.3", "Bad request", "Memory bank id(s) missing");
            throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
        }
        #endregion
        #region PutMBsWithOutId

        /// <summary>
        /// PUT form of the route above; it answers with the same 400.3.
        /// </summary>
        [HttpPut]
        [Route("{protocol}/{reader}/{deviceNfcId}/memorybank/")]
        public IHttpActionResult PutMBsWithOutId(string protocol, string reader, string deviceNfcId)
        {
            MessageCode errorData = new MessageCode();
            StatusCode errorCode = errorData.GetStatusCode("400.3", "Bad request", "Memory bank id(s) missing");
            throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
        }
        #endregion
        #region GetFilterMBsListWithoutReaderandDeviceNfcId

        /// <summary>
        /// With only the protocol segment present, every memory-bank path listed here fails with
        /// 400.1, because the peripheral id is the first segment expected after the protocol.
        /// </summary>
        [HttpGet]
        [Route("{protocol}/memorybanks/corrupt")]
        [Route("{protocol}/memorybanks/metadata")]
        [Route("{protocol}/memorybank/{memoryBankId}")]
        [Route("{protocol}/memorybanks")]
        public IHttpActionResult GetFilterMBsListWithoutReaderandDeviceNfcId(string protocol)
        {
            MessageCode errorData = new MessageCode();
            StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
            throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
        }
        #endregion
        #region PostFilterMBsList HTTP Call
        /// <summary>
        /// PostFilterMBsList HTTP call
        /// </summary>
        /// <returns> Filter memory bank list </returns>
        [HttpPost]
        [Route("{protocol}/{filterdata}/memorybanks")]
        public IHttpActionResult PostFilterMBsList(string protocol, string filterdata)
        {
            // Runs the same peripheral check as GetFilterMBsList, here for POST on the memorybanks
            // collection; the result again only chooses between 400.2 and 400.1.
            List<string> peripheralIdlist = filterdata.Split(',').ToList();
            IEnumerable<IPeripheralProperty> validperipheral = null;
            PeripheralProperties pobj = new PeripheralProperties(protocol);
            var peripheraldetails = pobj.GetPeripheralTypes(true);
            if (peripheraldetails != null)
            {
                validperipheral = peripheraldetails.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();
            }
            if (validperipheral != null && validperipheral.Count() > 0)
            {
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("400.2", "Bad request", "Device NFC id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }
            else
            {
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }
        }
        #endregion

        #region PostFilterMBsListWithoutReaderandDeviceNfcId
        /// <summary>
        /// Handles a POST that has nothing after the protocol except memorybanks, answered with
        /// 400.1 like the GET form.
        /// </summary>
        [HttpPost]
        [Route("{protocol}/memorybanks")]
        public IHttpActionResult PostFilterMBsListWithoutReaderandDeviceNfcId(string protocol)
        {
            MessageCode errorData = new MessageCode();
            StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
            throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
        }
        #endregion

        #region PutFilterMBsList HTTP Call
        /// <summary>
        /// PutFilterMBsList HTTP call
        /// </summary>
        /// <returns> Filter memory bank list </returns>
        [HttpPut]
        [Route("{protocol}/{filterdata}/memorybanks")]
        [Route("{protocol}/{filterdata}/memorybank/{memoryBankId}")]
        public IHttpActionResult PutFilterMBsList(string protocol, string filterdata)
        {
            // PUT form of the same check, covering both the whole collection and a single memory
            // bank. No parameter receives memoryBankId, so its value plays no part in the outcome.
            List<string> peripheralIdlist = filterdata.Split(',').ToList();
            IEnumerable<IPeripheralProperty> validperipheral = null;
            PeripheralProperties pobj = new PeripheralProperties(protocol);
            var peripheraldetails = pobj.GetPeripheralTypes(true);
            if (peripheraldetails != null)
            {
                validperipheral = peripheraldetails.Where(x => peripheralIdlist.Any(y => y == x.peripheralId)).ToList();
            }
            if (validperipheral != null && validperipheral.Count() > 0)
            {
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("400.2", "Bad request", "Device NFC id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }
            else
            {
                MessageCode errorData = new MessageCode();
                StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
            }
        }
        #endregion

        #region PutFilterMBsListWithoutReaderandDeviceNfcId
        /// <summary>
        /// PUT with no reader or device segment; the answer is always 400.1.
        /// </summary>
        [HttpPut]
        [Route("{protocol}/memorybanks")]
        [Route("{protocol}/memorybank/{memoryBankId}")]

        public IHttpActionResult PutFilterMBsListWithoutReaderandDeviceNfcId(string protocol)
        {
            MessageCode errorData = new MessageCode();
            StatusCode errorCode = errorData.GetStatusCode("400.1", "Bad request", "Peripheral id missing");
            throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, errorCode));
        }
        #endregion
    }
}
