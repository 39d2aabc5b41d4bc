/*
 * Pairs the device identity strings and interface with a sequence of IMemoryBank entries, each
 * holding only an id and version.
 */
using System.Collections.Generic;

namespace DeviceLayer
{
    public interface IDeviceMemoryBanks
    {
        string deviceName { get; set; }
        string device12nc { get; set; }
        string deviceSwVersion { get; set; }

        string @interface { get; set; }

        IEnumerable<IMemoryBank> memoryBanks { get; set; }
    }
}
