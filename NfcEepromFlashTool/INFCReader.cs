/*
 * Defines the operations each reader adapter provides, plus the SystemInfo record that
 * GetSystemInfo fills in.
 */
using System;

namespace NfcEepromFlashTool
{
    public interface INFCReader
    {
        string ReadUID();

        bool NFC_SelectReader(string id);


        bool GetSystemInfo(ref SystemInfo SysInfo);
        // @Present Password

        int PresentPassword(String sPassWordNumber, String sPassword);

        int WriteBlock(ushort sAddr, string sBlock);


        string ReadBlock(ushort iAddr);


        string Name();

        int DisConnectReader();
    }
    public struct SystemInfo
    {
        public bool blInfoOK;
        public string sUid;
        public byte bDSFID;
        public byte bAFI;
        /// <summary>
        /// ReadBytes treats this as the highest block index, so it reads usMemSize + 1 blocks.
        /// </summary>
        public ushort usMemSize;
        public byte bBlockSize;
        public byte bIC;
    }
}
