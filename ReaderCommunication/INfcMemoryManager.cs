/*
 * Declares a memory manager that holds a bank handler, starts communication, reads a bank layout
 * and reports invalid memory bank ids.
 */
using System.Collections.Generic;

namespace ReaderCommunication
{
    public interface INfcMemoryManager
    {
        NfcMemoryBankHandler NfcMemoryBankHandler { get; set; }

        void InitializeCommunication();

        int? ReadMemoryBankLayout(byte[] deviceByte);

        bool ValidateMultiOneDirtyBytes(out List<ushort> invalidMemorybankIds);
    }
}
