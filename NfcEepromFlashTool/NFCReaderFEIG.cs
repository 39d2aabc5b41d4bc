/*
 * Adapts the FEUSB_DLL native calls to INFCReader, passing each request straight through except
 * block reads, which are repeated while the reply contains Error.
 */
using System;
using System.IO.Ports;
using System.Linq;

namespace NfcEepromFlashTool
{
    public class NFCReaderFEIG : INFCReader
    {
        /// <summary>
        /// Static, so every instance shares this name; the constructor sets it.
        /// </summary>
        private static string sDeviceName = "";
        public NFCReaderFEIG()
        {
            sDeviceName = "FEIG";
        }
        bool INFCReader.NFC_SelectReader(string id)
        {
            // With no id the reader is selected by index 0, otherwise by the given id.
            if (string.IsNullOrEmpty(id))
            {
                return FEUSB_DLL.NFC_SelectReader(0);
            }
            else
            {
                return FEUSB_DLL.NFC_SelectReader(id);
            }
        }
        string INFCReader.ReadUID()
        {
            return FEUSB_DLL.NFC_ReadUID();
        }
        // Read system info (block count and block size)
        bool INFCReader.GetSystemInfo(ref SystemInfo SysInfo)
        {
            return FEUSB_DLL.NFC_GetSystemInfo(ref SysInfo);
        }


        int INFCReader.PresentPassword(string sPassWordNumber, string sPassword)
        {
            return FEUSB_DLL.NFC_PresentPassword(sPassWordNumber, sPassword);
        }


        string INFCReader.ReadBlock(ushort iAddress)
        {
            string block = FEUSB_DLL.NFC_ReadBlock(iAddress);
            byte tries = 0;
            // Polls with 5 ms pauses: one first read plus at most six re-reads, after which the
            // last reply is returned even if it still contains Error.
            while (block.Contains("Error"))
            {
                
                System.Threading.Thread.Sleep(5);
                if (tries > 5 || !block.Contains("Error"))
                {
                    break;
                }
                block = FEUSB_DLL.NFC_ReadBlock(iAddress);
                tries++;
            }

            return block;
        }
        int INFCReader.WriteBlock(ushort sAddr, string sBlock)
        {
            return FEUSB_DLL.NFC_WriteBlocks(sAddr, sBlock);
        }

        string INFCReader.Name()
        {
            return sDeviceName;
        }

        int INFCReader.DisConnectReader()
        {
            return FEUSB_DLL.DisconnectReader();
        }
    }
}
