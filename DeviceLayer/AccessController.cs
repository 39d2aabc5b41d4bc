using NfcEepromFlashTool;
using ReaderCommunication;

namespace DeviceLayer
{
    /// <summary>
    /// Gives access to the NFC content of the device held on a reader
    /// </summary>
    public class AccessController
    {
        /// <summary>
        /// The single failure code for every step here, including any exception.
        /// </summary>
        private const int ACCESS_FAILED = -1;
        private const string WRITE_PASSWORD_NUMBER = "02";
        private readonly NFCContentReader nfcContent = new NFCContentReader();

        /// <summary>
        /// Selects the reader, reads the UID and the whole memory of the device on it
        /// (NFCContentReader.DevicenfcReaderUid and NFCContentReader.Devicebytes)
        /// </summary>
        /// <param name="peripheralId">reader id</param>
        /// <param name="peripheralType">reader type</param>
        /// <returns>0, or -1 when a step fails</returns>
        public int UnlockNFCContent(string peripheralId, string peripheralType)
        {
            try
            {
                INFCReader nfcReader = NFCReaderFactory.Instance.SetNFCReader(peripheralType);
                // A null reader from the factory and a failed selection both stop here, before any
                // UID is read.
                if (nfcReader == null || !nfcReader.NFC_SelectReader(peripheralId))
                {
                    return ACCESS_FAILED;
                }
                // The UID goes into the shared static field before the check, so after a failed
                // read that field holds the invalid-UID text.
                NFCContentReader.DevicenfcReaderUid = nfcReader.ReadUID();
                if (NFCContentReader.DevicenfcReaderUid == FEUSB_DLL.UID_INVALID_TEXT)
                {
                    return ACCESS_FAILED;
                }
                // The memory is read only once a valid UID came back, and ReadBytes' result is
                // returned as is.
                return nfcContent.ReadBytes(nfcReader);
            }
            catch
            {
                return ACCESS_FAILED;
            }
        }

        /// <summary>
        /// Presents the tag's write password, so that the batch can be written
        /// </summary>
        /// <param name="nFCReader">the reader holding the device</param>
        /// <param name="peripheralType">reader type</param>
        /// <returns>0, or the reader's error</returns>
        public int UnlockWriteNFCContent(INFCReader nFCReader, string peripheralType)
        {
            try
            {
                // Password number "02" goes with the key from NfcUtilityImport. An exception gives
                // -1 rather than a reader error code.
                return nFCReader.PresentPassword(WRITE_PASSWORD_NUMBER, NfcUtilityImport.CorrectKey4Byte());
            }
            catch
            {
                return ACCESS_FAILED;
            }
        }
    }
}
