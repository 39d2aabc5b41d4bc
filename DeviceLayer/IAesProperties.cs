/*
 * Declares settable string properties plus a raw byte array payload.
 */
namespace DeviceLayer

{
    public interface IAesProperties
    {
        string memoryBankId { get; set; }
        string memoryBankVersion { get; set; }
        string ciphertext { get; set; }

        byte[] payload { get; set; }
    }
}
