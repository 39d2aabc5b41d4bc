/*
 * Plain holder for a device's name, device12nc and software version strings.
 */
namespace DeviceLayer
{
	public class DeviceMetadata: IDeviceMetadata
	{
		public string deviceName { get; set; }
		public string device12nc { get; set; }
		public string deviceSwVersion { get; set; }		
	}
}
