/*
 * Device identity, interface name and iv with the per-bank encrypted entries and metadata to
 * write; both interface-typed members rely on converter attributes for deserialization.
 */
using DeviceLayer;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeviceLayer
{
    public class NfcDeviceAesPropertyForWrite : IDeviceAesPropertyForWrite
    {
        public string deviceName { get; set; }
        public string device12nc { get; set; }
        public string deviceSwVersion { get; set; }
        public string @interface { get; set; }
        public string iv { get; set; }
        /// <summary>
        /// The entries deserialize as a List of NfcAesProperties, the concrete type named in the
        /// attribute.
        /// </summary>
        [JsonConverter(typeof(Common.ConcreteTypeConverter<List<NfcAesProperties>>))]
        public IEnumerable<IAesProperties> properties { get; set; }
        /// <summary>
        /// The metadata interface is filled with an NfcAesmetadata instance through the same
        /// converter.
        /// </summary>
        [JsonConverter(typeof(Common.ConcreteTypeConverter<NfcAesmetadata>))]
        public IAesmetadata metadata { get; set; }
    }
}
