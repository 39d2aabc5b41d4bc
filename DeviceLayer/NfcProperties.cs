/*
 * One memory bank's id, version and payload, plus optional chunks placed at offsets within that
 * bank.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeviceLayer
{
    public class NfcProperties : IProperties
    {
        public string memoryBankId { get; set; }
        public string memoryBankVersion { get; set; }
        /// <summary>
        /// Payload bytes are read and written through Common.ByteArrayConverter instead of
        /// Json.NET's default handling.
        /// </summary>
        [JsonConverter(typeof(Common.ByteArrayConverter))]
        public byte[] payload { get; set; }
        /// <summary>
        /// Offset chunks deserialize as a List of Payloadoffset, the concrete type named in the
        /// attribute.
        /// </summary>
        [JsonConverter(typeof(Common.ConcreteTypeConverter<List<Payloadoffset>>))]
        public IEnumerable<IPayloadWithOffset> payloadWithOffset { get; set; }
    }
}
