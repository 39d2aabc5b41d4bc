/*
 * Holds a memory bank id with an iv and ciphertext, all as strings.
 */
namespace DeviceLayer
{
    public interface Iaes
    {
        string memoryBankId { get; set; }

        string iv { get; set; }

        string ciphertext { get; set; }
    }
}
