/*
 * Carries a device's NFC id and memory bytes, plus the peripheral id and type that
 * DigitalTwin.Create passes to the reader.
 */
using ReaderCommunication;

namespace DeviceLayer
{
    public class DeviceList
    {
        public string deviceNfcId { get; set; }
        public byte[] fileBytes { get; set; }
        public string peripheralId { get; set; }
        public string peripheralType { get; set; }
    }
}
