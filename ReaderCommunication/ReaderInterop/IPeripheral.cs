/*
 * Contract for listing peripheral types, optionally including unsupported ones.
 */
using System.Collections.Generic;
using Common;

namespace ReaderCommunication.ReaderInterop
{
    public interface IPeripheral
    {
        IEnumerable<IPeripheralProperty> GetPeripheralTypes(bool includeUnsupported);
    }
}
