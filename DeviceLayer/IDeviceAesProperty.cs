/*
 * Groups a device's identifying strings and iv with its IAesPropertiesForGet items.
 */
using System.Collections.Generic;

namespace DeviceLayer
{
    public interface IDeviceAesProperty
    {
        string deviceName { get; set; }
        string device12nc { get; set; }
        string deviceSwVersion { get; set; }

        /// <summary>
        /// The @ prefix lets the C# keyword interface serve as the member name.
        /// </summary>
        string @interface { get; set; }

        string iv { get; set; }

        /// <summary>
        /// Aes properties
        /// </summary>
        IEnumerable<IAesPropertiesForGet> properties { get; set; }
    }
}
