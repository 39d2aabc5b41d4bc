/*
 * Repeats IMemoryBank's id and version fields and adds a whole payload plus a sequence of
 * IPayloadWithOffset pieces.
 */
using ReaderCommunication;
using System.Collections.Generic;

namespace DeviceLayer
{
    public interface IProperties
    {
        string memoryBankId { get; set; }
        string memoryBankVersion { get; set; }
        byte[] payload { get; set; }
        IEnumerable<IPayloadWithOffset> payloadWithOffset { get; set; }
    }
}
