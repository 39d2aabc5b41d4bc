/*
 * Data holder pairing a memory bank identifier and iv with decrypted text.
 */
using DeviceLayer;

namespace DeviceLayer
{
    public class AesforDecrypte : IAesforDecrypt
    {
        public string memoryBankId { get; set; }
        public string decryptedtext { get; set; }
        public string iv { get; set; }
    }
}
