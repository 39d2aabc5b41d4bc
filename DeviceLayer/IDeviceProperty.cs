/*
 * Like IDeviceMemoryBanks, but each entry is an IProperties item that also carries payload bytes
 * and offset-tagged payload pieces.
 */
using System.Collections.Generic;

namespace DeviceLayer
{
    public interface IDeviceProperty
    {
        string deviceName { get; set; }
        string device12nc { get; set; }
        string deviceSwVersion { get; set; }

        string @interface { get; set; }

        /// <summary>
        /// device properties
        /// </summary>
        IEnumerable<IProperties> properties { get; set; }
    }
}
