/*
 * Two run states, Stopped and Started, each tagged with its display name.
 */
using System.ComponentModel;

namespace DirectConfigAPI.ResponseHandler.Utilities
{
    public enum Status
    {
        [Description("Stopped")]
        Stopped = 0,
        [Description("Started")]
        Started = 1
    }
}
