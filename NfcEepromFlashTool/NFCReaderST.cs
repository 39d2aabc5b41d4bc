/*
 * Adapts the CR95HF_DLL native calls to INFCReader, forwarding each request unchanged.
 */
namespace NfcEepromFlashTool
{
    public class NFCReaderST : INFCReader
    {
        /// <summary>
        /// Static and shared by all instances; the constructor sets it to ST.
        /// </summary>
        private static string sDeviceName = "";
        public NFCReaderST()
        {
            sDeviceName = "ST";
        }
        bool INFCReader.NFC_SelectReader(string id)
        {
            // Always succeeds and ignores the id, so Main never stops at this step for this
            // adapter.
            return true;
        }
        string INFCReader.ReadUID()
        {
            return CR95HF_DLL.NFC_ReadUID();
        }
        // Read system info (block count and block size)
        bool INFCReader.GetSystemInfo(ref SystemInfo SysInfo)
        {
            return CR95HF_DLL.NFC_GetSystemInfo(ref SysInfo);
        }


        int INFCReader.PresentPassword(string sPassWordNumber, string sPassword)
        {
            return CR95HF_DLL.NFC_PresentPassword(sPassWordNumber, sPassword);
        }

        int INFCReader.WriteBlock(ushort sAddr, string sBlock)
        {
            return CR95HF_DLL.NFC_WriteBlock(sAddr, sBlock);
        }

        string INFCReader.ReadBlock(ushort iAddress)
        {
            // Unlike the FEIG adapter there is no retry, so ReadBytes fails on the first reply
            // that is not hex.
            return CR95HF_DLL.NFC_ReadBlock(iAddress);
        }


        string INFCReader.Name()
        {
            return sDeviceName;
        }

        int INFCReader.DisConnectReader()
        {
            // Disconnects through FEUSB_DLL, the same call the FEIG adapter makes.
            return FEUSB_DLL.DisconnectReader();
        }
    }
}
