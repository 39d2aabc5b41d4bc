/*
 * Identifies a memory bank by its id alone, with no version.
 */
namespace DeviceLayer
{
    public interface IMemoryBankAll
    {
        string memoryBankId { get; set; }
    }
}
