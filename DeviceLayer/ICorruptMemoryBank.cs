/*
 * Declares one settable string identifier, the element type of
 * ICorruptDeviceMemoryBanks.memoryBanks.
 */
namespace DeviceLayer
{
    public interface ICorruptMemoryBank
    {
        string memoryBankId { get; set; }
    }
}
