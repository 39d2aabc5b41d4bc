/*
 * Data holder pairing a memory bank identifier with an iv and ciphertext string.
 */
using DeviceLayer;

namespace DeviceLayer
{
    public class AesRecord : Iaes
    {
        public string memoryBankId { get; set; }
        public string iv { get; set; }
        public string ciphertext { get; set; }
    }
}
