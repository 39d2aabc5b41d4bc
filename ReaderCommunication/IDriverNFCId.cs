/*
 * Declares what a reader driver offers: choosing a reader and an ODM id, connecting, refreshing,
 * disconnecting, and reading or writing numbered blocks.
 */
using ReaderCommunication.ReaderInterop;

namespace ReaderCommunication
{
    public interface IDriverNFCId
    {
        string GetUniqueId();
        NfcResult Connect();
        bool RefreshConnection();
        bool Disconnect();
        ResultValue WriteBlock(int block, byte[] value);
        /// <summary>
        /// Block bytes come back through nfcData, while the returned ResultValue carries the
        /// outcome.
        /// </summary>
        ResultValue ReadBlock(int block, out byte[] nfcData);
        void SetSelectedReader(NfcReader reader);
        void SetOdmId(int odmId);

    }

}
