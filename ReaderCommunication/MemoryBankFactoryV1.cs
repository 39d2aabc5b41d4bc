/*
 * Parses a raw byte response into an NfcDataStructureV1 and builds the matching handler from it.
 * CreateDataStructure must run first, because the parse overrides and CreateMemoryBankHandler all
 * use nfcDataStructure. ParseSizeFields must come before ParseMemoryBanks, whose loop count is
 * MemoryLayoutCount.
 */
using ReaderCommunication;

internal class MemoryBankFactoryV1 : MemoryBankFactory
{
	internal MemoryBankFactoryV1()
	{
		NewDataStructure = 14;
	}

	protected override void CreateDataStructure()
	{
		nfcDataStructure = new NfcDataStructureV1();
	}

	protected override void ParseHeader(byte[] receivedData)
	{
		nfcDataStructure.LayoutVersion = receivedData[0];
		nfcDataStructure.LayoutMinorVersion = receivedData[1];
		nfcDataStructure.TamperFlags = receivedData[2];
	}

	/// <summary>
	/// Bytes 3 and 4 form a big-endian bank count; for example, 0x01, 0x02 gives 258. The cast
	/// throws InvalidCastException if the structure is not an NfcDataStructureV1.
	/// </summary>
	protected override void ParseSizeFields(byte[] receivedData)
	{
		((NfcDataStructureV1)nfcDataStructure).MemoryBankCount = (receivedData[3] << 8) + receivedData[4];
		nfcDataStructure.MemoryLayoutCount = receivedData[16];
	}

	/// <summary>
	/// This override and LimitSectors return the very array they receive, unchanged.
	/// </summary>
	protected override byte[] FilterResponse(byte[] receivedData)
	{
		return receivedData;
	}

	protected override byte[] LimitSectors(byte[] receivedData, int maxNumberOfSector1Mbs)
	{
		return receivedData;
	}

	protected override void ParseMemoryBanks(byte[] receivedData)
	{
		for (int index = 0; index < nfcDataStructure.MemoryLayoutCount; index++)
		{
			MemoryBank memoryBank = new MemoryBank();
			// Layout entries are read 15 bytes apart. The id joins the byte at entry offset 15
			// with the one at offset 19, so index 1 reads bytes 30 and 34.
			byte highByte = receivedData[index * 15 + 15];
			byte lowByte = receivedData[index * 15 + 19];
			ushort memoryBankId = (ushort)((highByte << 8) + lowByte);
			memoryBank.MemoryAddressInLayout = (receivedData[index * 15 + 8] << 8) + receivedData[index * 15 + 20];
			memoryBank.MemoryBankMajorVersion = receivedData[index * 15 + 21];
			memoryBank.MemoryBankMinorVersion = receivedData[index * 15 + 22];
			memoryBank.IndexInLayout = index;
			memoryBank.DirtyBitIndex = index;
			nfcDataStructure.AddMemoryBank(memoryBankId, memoryBank);
		}
	}

	protected override NfcMemoryBankHandler CreateMemoryBankHandler(IDriverNFCId deviceNfcId)
	{
		return new NfcMemoryBankHandlerV1(deviceNfcId, (NfcDataStructureV1)nfcDataStructure);
	}
}
