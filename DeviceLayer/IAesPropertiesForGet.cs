/*
 * Declares two settable strings, matching two property names in IAesProperties.
 */
namespace DeviceLayer
{
    public interface IAesPropertiesForGet
    {
        string memoryBankId { get; set; }
        string ciphertext { get; set; }
    }
}
