/*
 * Success flag and message for an operation, plus any memory bank ids it returns.
 */
using System.Collections.Generic;

namespace DeviceLayer
{
    public class ResponseObject
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public IEnumerable<IMemoryBankAll> memorybankIds { get; set; }
    }

}
