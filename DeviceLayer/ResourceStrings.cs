using System.Collections.Generic;

/// <summary>
/// String table of the device layer: the ids the code looks up
/// </summary>
internal static class ResourceStrings
{
    /// <summary>
    /// Keys must stay unique, because a repeated key makes this initializer throw and the class
    /// then fails on first use. Texts may repeat, since several ids share one answer.
    /// </summary>
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        // AESDecrypt's answers when it fails
        { 37939, "CANNOT DECRYPT" },
        { 38073, "CANNOT DECRYPT" },
        { 38045, "IV OF PAYLOAD DONT MATCH" },
        // messages the controllers match
        { 37935, "400.11 Malformed input data" },
        { 38061, "Device info invalid" },
        { 38089, "Memory bank id(s) missing" },
        { 38141, "Device info invalid" },
        // wrap the decrypted text into NfcProperties' JSON
        { 37909, "}" },
        { 37911, "{" },
        { 38113, "{" },
        { 38143, "}" },
        // the header memory bank: its id, its versions and the pieces of SW version, 12NC and name
        { 37907, "0-NA" },
        { 37967, "0-NA" },
        { 37993, "1.29" },
        { 37996, "0.29" },
        { 37986, "2.29" },
        { 38015, "3.29" },
        { 38001, "." },
        { 38006, "{0:X2}" },
        { 38008, "\0" },
        // the memory bank version that "all" leaves out: an empty memory bank
        { 38299, "0.5" },
        // reader types
        { 38472, "LCN9630" },
        { 38495, "ST" },
        { 38496, "FEIG" },
        { 38512, "LCN9620" },
        { 38520, "LCN9610" },
    };

    /// <summary>
    /// An id that is not in the table throws KeyNotFoundException; there is no fallback text.
    /// </summary>
    internal static string GetString(int id)
    {
        return strings[id];
    }
}

/// <summary>
/// Number table of the device layer: places and lengths of name and 12NC in the header memory bank
/// </summary>
internal static class ConfigConstants
{
    /// <summary>
    /// Worked out: for versions 0.29 and 1.29 the name covers places 2 to 17 and the 12NC covers 18
    /// to 23. For 2.29 and 3.29 the 12NC covers 2 to 7 and the name covers 8 to 23.
    /// </summary>
    private static readonly Dictionary<int, int> values = new Dictionary<int, int>
    {
        { 6, 2 },   // name, versions 0.29 and 1.29
        { 7, 18 },  // 12NC, versions 0.29 and 1.29
        { 8, 8 },   // name, versions 2.29 and 3.29
        { 9, 2 },   // 12NC, versions 2.29 and 3.29
        { 10, 16 }, // length of the name
        { 11, 6 },  // length of the 12NC
    };

    internal static int GetValue(int id)
    {
        return values[id];
    }
}
