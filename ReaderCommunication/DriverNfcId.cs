using System;
using NfcEepromFlashTool;
using ReaderCommunication.ReaderInterop;

namespace ReaderCommunication
{
    /// <summary>
    /// A device identified by its NFC id, reached through the selected reader
    /// </summary>
    public class DriverNfcId : IDriverNFCId
    {
        /// <summary>
        /// A device identified by its NFC id, reached through the selected reader.
        /// </summary>
        private readonly string _deviceNfcId;
        private NfcReader _selectedReader;
        private INFCReader _nfcReader;
        private int _odmId;

        public DriverNfcId(string deviceNfcId)
        {
            this._deviceNfcId = deviceNfcId;
        }

        public string GetUniqueId()
        {
            return this._deviceNfcId;
        }

        public void SetSelectedReader(NfcReader reader)
        {
            this._selectedReader = reader;
        }

        public void SetOdmId(int odmId)
        {
            this._odmId = odmId;
        }

        /// <summary>
        /// Selects the reader and checks that the device is on it
        /// </summary>
        public NfcResult Connect()
        {
            // SetSelectedReader must be called before Connect; without it the result is always
            // ConnectionError.
            if (this._selectedReader == null)
            {
                return NfcResult.ConnectionError;
            }

            this._nfcReader = NFCReaderFactory.Instance.SetNFCReader(this._selectedReader.ReaderName);
            if (this._nfcReader == null || !this._nfcReader.NFC_SelectReader(this._selectedReader.UniqueId))
            {
                return NfcResult.ConnectionError;
            }

            // The reader was selected, but a UID other than this device's means a different
            // device, or none, is present.
            return this._nfcReader.ReadUID() == this._deviceNfcId ? NfcResult.Ok : NfcResult.CommunicationError;
        }

        public bool RefreshConnection()
        {
            return this.Connect() == NfcResult.Ok;
        }

        public bool Disconnect()
        {
            // False if Connect never created a reader.
            return this._nfcReader != null && this._nfcReader.DisConnectReader() == 0;
        }

        public ResultValue WriteBlock(int block, byte[] value)
        {
            if (this._nfcReader == null)
            {
                return ResultValue.ConnectionError;
            }

            // Bytes go out as uppercase hex without separators: { 0x0A, 0xFF } becomes "0AFF".
            return this._nfcReader.WriteBlock((ushort)block, BitConverter.ToString(value).Replace("-", string.Empty)) == 0 ? ResultValue.Success : ResultValue.CommunicationError;
        }

        public ResultValue ReadBlock(int block, out byte[] nfcData)
        {
            nfcData = null;
            if (this._nfcReader == null)
            {
                return ResultValue.ConnectionError;
            }

            try
            {
                // Only FormatException is mapped below; a string too long for UInt32 throws
                // OverflowException to the caller.
                nfcData = BitConverter.GetBytes(Convert.ToUInt32(this._nfcReader.ReadBlock((ushort)block), 16));
                // GetBytes follows host byte order; on a little-endian host the reversal puts the
                // most significant byte first.
                Array.Reverse(nfcData);
                return ResultValue.Success;
            }
            catch (FormatException)
            {
                return ResultValue.CommunicationError;
            }
        }
    }
}
