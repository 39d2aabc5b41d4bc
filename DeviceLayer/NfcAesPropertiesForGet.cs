/*
 * Memory bank identifier with its ciphertext string, used as the read-side entry type.
 */
using DeviceLayer;

namespace DeviceLayer
{
    public class NfcAesPropertiesForGet : IAesPropertiesForGet
    {
        public string memoryBankId { get; set; }
        public string ciphertext { get; set; }
    }
}
