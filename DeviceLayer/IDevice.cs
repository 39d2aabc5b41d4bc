/*
 * Declares string identifier and status properties beside a nested metadata object.
 */
namespace DeviceLayer
{
   public interface IDevice
    {
        string deviceNfcId { get; set; }
        IDeviceMetadata deviceMetadata { get; set; }
        
        string deviceOwpStatus { get; set; }
    }
}
