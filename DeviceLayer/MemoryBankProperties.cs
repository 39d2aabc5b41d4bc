/*
 * Pairs a memory bank identifier with its version string.
 */
namespace DeviceLayer
{
	public class MemoryBankProperties: IMemoryBank
	{
        public string memoryBankId { get; set; }
        public string memoryBankVersion { get; set; }
	}
}
