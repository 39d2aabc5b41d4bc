/*
 * Identifier of one memory bank, as listed by NfcCorruptDeviceMemoryBanks.
 */
namespace DeviceLayer
{
    public class MemoryBankCorruptProperties : ICorruptMemoryBank
    {
        public string memoryBankId { get; set; }
    }
}
