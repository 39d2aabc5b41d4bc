/*
 * A data chunk and its offset within a memory bank, with the bytes converted by
 * Common.ByteArrayConverter.
 */
using Newtonsoft.Json;

namespace DeviceLayer
{
    public class Payloadoffset : IPayloadWithOffset
    {
        public int memoryBankParameterOffset { get; set; }
        [JsonConverter(typeof(Common.ByteArrayConverter))]
        public byte[] data { get; set; }
    }
}
