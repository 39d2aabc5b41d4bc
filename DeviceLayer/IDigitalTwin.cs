/*
 * Ties a device NFC id to its IDevice data, raw bytes and MemoryBank objects looked up by string
 * key.
 */
using System.Collections.Generic;
using ReaderCommunication;

namespace DeviceLayer
{
    public interface IDigitalTwin
    {
        string DeviceNfcId { get; set; }
        IDevice Devicedata { get; set; }

        byte[] Devicebytes { get; set; }

        Dictionary<string, MemoryBank> MemoryBank { get; set; }
    }
}
