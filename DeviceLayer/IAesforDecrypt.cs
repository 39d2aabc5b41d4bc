/*
 * Declares three settable string properties, one of them named memoryBankId.
 */
namespace DeviceLayer
{
    public interface IAesforDecrypt
    {
        string memoryBankId { get; set; }
        string decryptedtext { get; set;}  
        string iv {  get; set; }
    }
}
