/*
 * Device name, device12nc, software version and interface with the device's memory bank entries,
 * each an IMemoryBank.
 */
using System.Collections.Generic;

namespace DeviceLayer
{
    public class NfcDeviceMemoryBanks : IDeviceMemoryBanks
    {
        public string deviceName { get; set; }
        public string device12nc { get; set; }
        public string deviceSwVersion { get; set; }
        public string @interface { get; set; }
        public IEnumerable<IMemoryBank> memoryBanks { get; set; }

    }
}
