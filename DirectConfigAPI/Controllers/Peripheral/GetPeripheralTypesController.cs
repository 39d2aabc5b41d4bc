/*
 * Lists peripheral types for a protocol through the route peripheral/v1/types. The protocol
 * defaults to "nfc", and unsupported types are included unless the caller passes
 * unsupported=false. An empty protocol gives 400, and a null result from PeripheralProperties
 * gives 404 with a MessageCode body. Otherwise the types are returned sorted by peripheralType.
 */
using ReaderCommunication.ReaderInterop;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Common;
using DirectConfigAPI.ResponseHandler;

namespace DirectConfigAPI.Controllers.Peripheral
{
    [RoutePrefix("peripheral/v1")]
    public class GetPeripheralTypesController : ApiController
    {
        private string _message;
        [Route("types")] 
        public IHttpActionResult GetPeripheralInformation(string protocol="nfc", bool unsupported = true)
        {
            // The "nfc" default covers only an omitted parameter, so this check catches an
            // explicitly empty value.
            if (string.IsNullOrEmpty(protocol))
            {
                _message = "Protocol is not specified!";
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, _message));
            }
            var peripherals = new PeripheralProperties(protocol).GetPeripheralTypes(unsupported);
            if (peripherals == null)
            {
                var notfoundmsg = new MessageCode().GetStatusCode("404.1", "Not found", "Peripheral not found");
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound, notfoundmsg));
            }
            return Ok(peripherals.OrderBy(p=>p.peripheralType).ToList<IPeripheralProperty>());

        }
    }  
}
