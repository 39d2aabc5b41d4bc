/*
 * Device identity and interface with a list of per-bank properties carrying payloads.
 */
using DeviceLayer;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeviceLayer
{
    public class NfcDeviceProperty:IDeviceProperty
    {
        public string deviceName { get; set; }
        public string device12nc { get; set; }
        public string deviceSwVersion { get; set; }
        public string @interface { get; set; }
        /// <summary>
        /// The interface-typed collection deserializes through the converter as a List of
        /// NfcProperties.
        /// </summary>
        [JsonConverter(typeof(Common.ConcreteTypeConverter<List<NfcProperties>>))]
        public IEnumerable<IProperties> properties { get; set; }
    }
}
