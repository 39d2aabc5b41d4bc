using ReaderCommunication;

internal class V3ReaderProtocol : V2ReaderProtocol
{
	internal V3ReaderProtocol()
	{
		NewDataStructure = 23;
	}

	protected override void CreateDataStructure()
	{
		nfcDataStructure = (NfcDataStructure)new NfcDataStructureV3();
	}
}
