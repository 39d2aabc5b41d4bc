/*
 * Adapts the V1 parser to a second response layout. The response is trimmed first. The bank count
 * and layout count come from other byte positions, and four device dirty bytes are stored before
 * the bank entries are read. LimitSectors and CreateMemoryBankHandler are inherited from V1, so
 * the handler still receives the structure cast to NfcDataStructureV1.
 */
using System.Collections.Generic;
using ReaderCommunication;

internal class MemoryBankFactoryV2 : MemoryBankFactoryV1
{
	internal MemoryBankFactoryV2()
	{
		NewDataStructure = 23;
	}

	protected override void CreateDataStructure()
	{
		nfcDataStructure = new NfcDataStructureV2();
	}

	/// <summary>
	/// The high byte of the count sits at index MAX_ALLOWED_MBS_V2 and the low byte at index 8. The
	/// layout count is a single byte, so it ranges from 0 to 255.
	/// </summary>
	protected override void ParseSizeFields(byte[] receivedData)
	{
		((NfcDataStructureV1)nfcDataStructure).MemoryBankCount = (receivedData[MAX_ALLOWED_MBS_V2] << 8) + receivedData[8];
		nfcDataStructure.MemoryLayoutCount = receivedData[3];
	}

	protected override byte[] FilterResponse(byte[] receivedData)
	{
		List<byte> list = new List<byte>(receivedData);
		// Drops bytes 4 to 7, so the former byte 8 becomes byte 4. An array shorter than 8 bytes
		// makes RemoveRange throw ArgumentException.
		list.RemoveRange(4, 4);
		return list.ToArray();
	}

	protected override void ParseMemoryBanks(byte[] receivedData)
	{
		NfcDataStructureV2 dataStructure = (NfcDataStructureV2)nfcDataStructure;
		byte[] deviceDirtyBytes = new byte[4];
		deviceDirtyBytes[0] = receivedData[4];
		deviceDirtyBytes[1] = receivedData[16];
		deviceDirtyBytes[2] = receivedData[MEMORYBANKMINORVERSION_OFFSET_V2];
		deviceDirtyBytes[3] = receivedData[MAX_ALLOWED_MBS_V2];
		dataStructure.DeviceDirtyBytes = deviceDirtyBytes;
		for (int index = 0; index < nfcDataStructure.MemoryLayoutCount; index++)
		{
			MemoryBank memoryBank = new MemoryBank();
			// Only the high byte is shifted in, so every id here has a zero low byte. Entries are
			// MEMORYBANKMINORVERSION_OFFSET_V2 bytes apart.
			ushort memoryBankId = (ushort)(receivedData[index * MEMORYBANKMINORVERSION_OFFSET_V2 + 21] << 8);
			memoryBank.MemoryAddressInLayout = (receivedData[index * MEMORYBANKMINORVERSION_OFFSET_V2 + 24] << 8) + receivedData[index * MEMORYBANKMINORVERSION_OFFSET_V2 + 25];
			memoryBank.MemoryBankMajorVersion = receivedData[index * MEMORYBANKMINORVERSION_OFFSET_V2 + 26];
			memoryBank.MemoryBankMinorVersion = receivedData[index * MEMORYBANKMINORVERSION_OFFSET_V2 + 27];
			memoryBank.IndexInLayout = index;
			memoryBank.DirtyBitIndex = index;
			nfcDataStructure.AddMemoryBank(memoryBankId, memoryBank);
		}
	}
}
