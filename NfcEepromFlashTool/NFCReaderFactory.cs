/*
 * Singleton that maps a reader name to an INFCReader: FEIG, LCN9620, LCN9610, LCN9630 and LCN9640
 * give the FEIG adapter, while ST and LCN9600 give the ST adapter.
 */
namespace NfcEepromFlashTool
{
    public sealed class NFCReaderFactory
    {
        private NFCReaderFactory() { }
        private static readonly NFCReaderFactory instance = new NFCReaderFactory();
        public static NFCReaderFactory Instance
        {
            get { return instance; }
        }
        public INFCReader SetNFCReader(string resourceDesc)
        {
            INFCReader nfcReader = null;
            if (resourceDesc == "FEIG" || resourceDesc == "LCN9620" || resourceDesc == "LCN9610" || resourceDesc == "LCN9630" || resourceDesc == "LCN9640")
            {
                nfcReader = new NFCReaderFEIG();
            }
            if (resourceDesc == "ST" || resourceDesc == "LCN9600")
            {
                nfcReader = new NFCReaderST();
            }
            // Any other name, including null, yields null.
            return nfcReader;
        }
    }
}
