using System.Collections.Generic;

namespace ReaderCommunication
{
    /// <summary>
    /// Number table of the memory layout: the ids the code looks up
    /// </summary>
    internal static class ConstantValues
    {
        /// <summary>
        /// Keyed by lookup id, not by value; only these three ids resolve.
        /// </summary>
        private static readonly Dictionary<int, int> values = new Dictionary<int, int>
        {
            { 13, 13 },   // memory bank id of an indirection
            { 27, 0x0F }, // mask of the ODM id
            { 37, 460 },  // address of the second indirection (V5)
        };

        /// <summary>
        /// Ids missing from the table throw KeyNotFoundException.
        /// </summary>
        internal static int GetValue(int id)
        {
            return values[id];
        }
    }

    /// <summary>
    /// Message formats of the memory bank handlers
    /// </summary>
    internal static class Strings
    {
        internal const string DirtyBitModificationNotAllowed = "Modification of the dirty bit of index {0} not allowed";
    }
}
