/*
 * Declares device identity strings plus a sequence of memory bank entries.
 */
namespace DeviceLayer
{
    public interface ICorruptDeviceMemoryBanks
    {
        string deviceName { get; set; }
        string device12nc { get; set; }
        
        string deviceSwVersion { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword interface serve as a property name.
        /// </summary>
        string @interface { get; set; }

        IEnumerable<ICorruptMemoryBank> memoryBanks { get; set; }
         
    }
}
