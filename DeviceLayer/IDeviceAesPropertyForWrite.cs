/*
 * Mirrors IDeviceAesProperty's fields, but its properties are IAesProperties items and it adds an
 * IAesmetadata metadata object.
 */
using System.Collections.Generic;

namespace DeviceLayer
{
    public interface IDeviceAesPropertyForWrite
    {
        string deviceName { get; set; }
        string device12nc { get; set; }
        string deviceSwVersion { get; set; }

        string @interface { get; set; }

        string iv { get; set; }

        IEnumerable<IAesProperties> properties { get; set; }

        IAesmetadata metadata { get; set; }
    }
}
