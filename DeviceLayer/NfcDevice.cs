/*
 * Links an NFC id to device metadata and an OWP status string.
 */
namespace DeviceLayer
{
    public class NfcDevice : IDevice
    {
        public string deviceNfcId { get; set; }
        public IDeviceMetadata deviceMetadata { get; set; }
        public string deviceOwpStatus { get; set; }
    }

}
