using System.Collections.Generic;

/// <summary>
/// String table of the reader communication: the ids the code looks up
/// </summary>
internal static class ResourceLoader
{
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        { 30754, "USB" },
        { 30758, "FEIG" },
        { 30766, "ST" },
        { 30782, "nfc" },
        { 30918, "LCN9610" },
        { 30926, "ST" },
        { 30934, "LCN9620" },
        { 30942, "LCN9630" },
        { 30963, "FEIG" },
        { 30966, "Unknown" },
        { 31784, "memoryBankIds" },
        { 31806, "memoryBankIds" },
        { 31962, "memoryBankIds" },
    };

    internal static string LookupString(int id)
    {
        return strings[id];
    }
}
