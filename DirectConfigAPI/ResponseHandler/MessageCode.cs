/*
 * Builds the error bodies that controllers place in HttpResponseException responses. Each method
 * only copies its arguments into a new StatusCode or, with a memory bank list attached, a
 * StatusCodeMBAll.
 */
using System.Collections.Generic;
using DirectConfigAPI.ResponseHandler.Utilities;
using DeviceLayer;

namespace DirectConfigAPI.ResponseHandler
{
    public class MessageCode
    {
        public StatusCode GetStatusCode(string status, string message, string description)
        {
            return new StatusCode {status = status, message = message, description = description};
        }
        public StatusCodeMBAll GetStatusCodeMBAll(string status, string message, string description, IEnumerable<IMemoryBankAll> memorybankIds)
        {
            return new StatusCodeMBAll { status = status, message = message, description = description,memorybankIds=memorybankIds };
        }
    }
}
