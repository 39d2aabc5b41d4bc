/*
 * Holds just the three identity strings that the other device interfaces repeat.
 */
namespace DeviceLayer
{
    public interface IDeviceMetadata
    {
        string deviceName { get; set; }
        string device12nc { get; set; }
        string deviceSwVersion { get; set; }
    }
}
