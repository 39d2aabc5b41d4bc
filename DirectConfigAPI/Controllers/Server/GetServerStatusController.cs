/*
 * Answers server/v1/status with the status object built by DCSServiceDetails, turning a null
 * result into a plain 400 error. Every POST to server/v1/configuration or server/v1/config is
 * rejected with a 400 MessageCode body.
 */
using DirectConfigAPI.ResponseHandler;
using DirectConfigAPI.ResponseHandler.Utilities;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;



namespace DirectConfigAPI.Controllers.Server
{
    [RoutePrefix("server/v1")]
    public class GetServerStatusController : ApiController
    {
        private string _message;
        [HttpGet]
        [Route("status")]
        public IHttpActionResult apiGetDCSServiceStatusWithDetails()
        {
            // DCSServiceDetails derives from this controller, so this call creates a second
            // controller object only to read its status values.
            var info = new DCSServiceDetails().GetDCSServiceStatusWithDetails();
            if (info == null)
            {
                _message = "Could not get the response from the server!";
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, _message));
            }
            return Ok(info);
        }
        [HttpPost]
        [Route("configuration")]
        [Route("config")]
        public IHttpActionResult SetServerConfiguration()
        {

            // Both routes reach this action. It throws unconditionally, so no request body is ever
            // read.
            var unsuppMsgError = new MessageCode().GetStatusCode("400", "Bad request", "Request not supported");
            throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.BadRequest, unsuppMsgError));
        }


    }
}
