/*
 * Numeric version, configuration id and creation time string for encrypted content.
 */
using DeviceLayer;

namespace DeviceLayer
{
    public class NfcAesmetadata : IAesmetadata
    {
        public int version { get; set; }
        public string configurationID { get; set; }
        public string createdAt { get; set; }
    }
}
