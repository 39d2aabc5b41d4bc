using ReaderCommunication;

/// <summary>
/// Differs from V2 only in the structure type it creates.
/// </summary>
internal class MemoryBankFactoryV3 : MemoryBankFactoryV2
{
	internal MemoryBankFactoryV3()
	{
		NewDataStructure = 23;
	}

	protected override void CreateDataStructure()
	{
		nfcDataStructure = new NfcDataStructureV3();
	}
}
