/*
 * Wraps a single memory bank identifier, as listed in ResponseObject results.
 */
namespace DeviceLayer
{
    public class MemoryBankAll : IMemoryBankAll
    {
        public string memoryBankId { get; set; }
    }
}
