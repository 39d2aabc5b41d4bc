/*
 * Like IDigitalTwin, but holds IDeviceMetadata and keys its MemoryBank dictionary by ushort rather
 * than string.
 */
using System.Collections.Generic;
using ReaderCommunication;

namespace DeviceLayer
{
    public interface INfcContentProperties
    {
        string DeviceNFCId { get; set; }
        IDeviceMetadata DeviceMetadata { get; set; }
        Dictionary<ushort, MemoryBank> MemoryBank { get; set; }
    }
}
