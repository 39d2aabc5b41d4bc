/*
 * One memory bank entry for encrypted content: identifier, version, ciphertext string and raw
 * payload bytes, also named as the concrete list type by the AES device classes.
 */
using DeviceLayer;
using Newtonsoft.Json;

namespace DeviceLayer
{
    public class NfcAesProperties : IAesProperties
    {
        public string memoryBankId { get; set; }
        public string memoryBankVersion { get; set; }
        public string ciphertext { get; set; }
        public byte[] payload { get; set; }
    }
}
