/*
 * Groups a device's NFC id and metadata with its memory banks, keyed here by ushort, unlike the
 * string keys in DigitalTwinDevices.
 */
using System.Collections.Generic;

namespace DeviceLayer
{
    public class NfcContentProperties : INfcContentProperties
    {
        public string DeviceNFCId { get; set; }
        public IDeviceMetadata DeviceMetadata { get; set; }
        public Dictionary<ushort, ReaderCommunication.MemoryBank> MemoryBank { get; set; }
    }

}
