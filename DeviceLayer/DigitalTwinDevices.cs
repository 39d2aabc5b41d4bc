/*
 * Cache entry pairing an NFC id with its memory byte image; DigitalTwin fills only the id and
 * bytes, leaving Devicedata and MemoryBank unset.
 */
using ReaderCommunication;
using System.Collections.Generic;

namespace DeviceLayer
{
    public class DigitalTwinDevices : IDigitalTwin
    {
        public string DeviceNfcId { get; set; }
        public IDevice Devicedata { get; set; }
        public byte[] Devicebytes { get; set; }
        public Dictionary<string, ReaderCommunication.MemoryBank> MemoryBank { get; set; }
    }
}
