/*
 * Device identity fields plus the memory banks reported as corrupt; the @ prefix lets the C#
 * keyword interface serve as a property name.
 */
using System.Collections.Generic;

namespace DeviceLayer
{
    public class NfcCorruptDeviceMemoryBanks : ICorruptDeviceMemoryBanks
    {
        public string deviceName { get; set; }
        public string device12nc { get; set; }
        public string deviceSwVersion { get; set; }
        public string @interface { get; set; }
        public IEnumerable<ICorruptMemoryBank> memoryBanks { get; set; }
    }
}
