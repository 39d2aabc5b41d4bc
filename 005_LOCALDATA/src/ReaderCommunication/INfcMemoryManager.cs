using System.Collections.Generic;
using NfcEepromFlashTool.DataDump;
using NfcEepromFlashTool.MemoryBank;
using NfcEepromFlashTool.MemoryBank.MemoryBankItems;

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
