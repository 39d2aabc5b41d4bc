using System.Collections.Generic;
using System.Text;
using NfcEepromFlashTool;

namespace ReaderCommunication.ReaderInterop
{
    /// <summary>
    /// Finds the NFC readers connected to the machine through the reader drivers
    /// </summary>
    public static class DllImport
    {
        private const string FEIG_READER_NAME = "FEIG";
        private const string ST_READER_NAME = "ST";

        [System.Runtime.InteropServices.DllImport("feusb.dll")]
        private static extern int FEUSB_GetScanListSize();

        [System.Runtime.InteropServices.DllImport("feusb.dll")]
        private static extern int FEUSB_GetScanListPara(int iNdx, string sId, ref byte bData);

        /// <summary>
        /// Gets the connected FEIG readers (one per scan list entry, identified by its Device-ID) and the ST CR95HF reader
        /// </summary>
        /// <param name="useSupportedReadersOnly">Whether to list the supported readers only; every reader found here is one the reader factory supports</param>
        /// <returns>The connected readers</returns>
        public static List<NfcReader> GetAvailableNfcReaders(bool useSupportedReadersOnly)
        {
            List<NfcReader> nfcReaders = new List<NfcReader>();
            if (FEUSB_DLL.FEUSB_Init() == 0)
            {
                for (int i = 0; i < FEUSB_GetScanListSize(); i++)
                {
                    byte[] deviceId = new byte[64];
                    if (FEUSB_GetScanListPara(i, "Device-ID", ref deviceId[0]) == 0)
                    {
                        nfcReaders.Add(new NfcReader { ReaderName = FEIG_READER_NAME, UniqueId = Encoding.UTF8.GetString(deviceId).Split('\0')[0], Type = NfcReaderType.Feig });
                    }
                }
            }
            if (CR95HF_DLL.CR95HF_Init() == 0)
            {
                nfcReaders.Add(new NfcReader { ReaderName = ST_READER_NAME, UniqueId = ST_READER_NAME, Type = NfcReaderType.St });
            }
            return nfcReaders;
        }
    }
}
