/*
 * Device identity, interface name and iv together with the per-bank ciphertext entries read from a
 * device.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeviceLayer
{
    public class NfcDeviceAesProperty : IDeviceAesProperty
    {
        public string deviceName { get; set; }
        public string device12nc { get; set; }
        public string deviceSwVersion { get; set; }
        public string @interface { get; set; }
        public string iv { get; set; }
        /// <summary>
        /// Json.NET cannot create an interface-typed collection itself, so this attribute names
        /// List&lt;NfcAesProperties&gt; as the concrete type for it.
        /// </summary>
        [JsonConverter(typeof(Common.ConcreteTypeConverter<List<NfcAesProperties>>))]
        public IEnumerable<IAesPropertiesForGet> properties { get; set; }
    }
}
