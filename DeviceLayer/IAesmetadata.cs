/*
 * Declares an integer version plus two strings; createdAt is text, not a date type.
 */
using System.Net.NetworkInformation;


namespace DeviceLayer
{
    public interface IAesmetadata
    {
        int version { get; set; }
        string configurationID { get; set; }
        string createdAt { get; set; }
    }
}
