/*
 * Identifies a memory bank by id and version, both kept as strings.
 */
namespace DeviceLayer
{
    public interface IMemoryBank
    {
        string memoryBankId { get; set; }
        string memoryBankVersion { get; set; }
    }
}
