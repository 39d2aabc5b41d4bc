/*
 * Parses a raw NFC memory image into a memory bank layout. ReadMemoryBankLayout copies the sector
 * 1 header and checks its version. When more banks are declared than sector 1 holds, it follows an
 * indirection chain elsewhere in the image and appends each chunk to the header.
 * CreateMemoryBankHandler then picks the factory for that version and stores the resulting handler
 * in NfcMemoryBankHandler. ValidateMultiOneDirtyBytes depends on that stored handler, so a layout
 * must be read successfully before validation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#nullable enable
namespace ReaderCommunication
{
  public class ReaderMemoryManager : INfcMemoryManager
  {
    /// <summary>
    /// Sector 1 begins at RF block 32. With 4-byte blocks that is byte 128 of the image. Header
    /// offsets below are relative to the start of that 128-byte sector.
    /// </summary>
    private const int RF_BLOCK_ADDRESS_SECTOR_1 = 32;
    private const int RF_BLOCK_ADDRESS_PER_SECTOR_AMOUNT = 32;
    private const int BYTES_PER_RF_BLOCK = 4;
    private const int BYTES_PER_RF_SECTOR = 128;
    private const int HEADER_VERSION_ADDRESS = 1;
    private const int MAX_NUMBER_OF_MEMORYBANKS_ADDRESS = 3;
    private const int INDIRECTION_ADDRESS = 120;
    private const int INDIRECTION_BYTES_TO_READ_ADDRESS = 122;
    private const int MEMORYBANK_HEADER_OVERHEAD = 3;
    private const int MEMORYBANK_INDIRECTION_ADDRESS_OFFSET = 2;
    private const int MEMORYBANK_INDIRECTION_BYTES_TO_READ_OFFSET = 4;
    private const int HEADER_MEMORYBANK_LENGTH = 6;
    private const int MAX_HEADER_LENGTH_SECTOR_1 = 128;
    private const int MAX_HEADER_VERSION = 5;
    private const int MAX_NUMBER_OF_MEMORYBANKS_SECTOR1 = 19;
    /// <summary>
    /// Version 5 headers store the indirection pointer at 117/119 instead of 120/122, use 7-byte
    /// bank records instead of 6, and fit 16 banks in sector 1 instead of 19.
    /// </summary>
    private const int INDIRECTION_ADDRESS_V5 = 117;
    private const int INDIRECTION_BYTES_TO_READ_ADDRESS_V5 = 119;
    private const int MAX_HEADER_LENGTH_SECTOR_1_V5 = 128;
    private const int HEADER_MEMORYBANK_LENGTH_V5 = 7;
    private const int MAX_NUMBER_OF_MEMORYBANKS_SECTOR1_V5 = 16;
    private const int ODM_ID_ADDRESS_V4_V5 = 8;
    private const int SECOND_INDIRECTION_ADDRESS_V5 = 460;
    private readonly IDriverNFCId _deviceNfcId;
    private readonly HashSet<ushort> _modifiedMemoryBanksInThisWriteSession;
    private readonly HashSet<ushort> _multioneDirtyBytesModifiedMemoryBanksInThisWriteSession;

    public ReaderMemoryManager(IDriverNFCId deviceNfcId)
    {
      this._deviceNfcId = deviceNfcId;
      this._modifiedMemoryBanksInThisWriteSession = new HashSet<ushort>();
      this._multioneDirtyBytesModifiedMemoryBanksInThisWriteSession = new HashSet<ushort>();
    }

    /// <summary>
    /// Stays null until a layout is read. A later failed read leaves the previous handler in place.
    /// </summary>
    public NfcMemoryBankHandler? NfcMemoryBankHandler { get; set; }

    public void InitializeCommunication()
    {
      // Starts each communication session with an empty set of dirty-byte-modified banks.
      this._multioneDirtyBytesModifiedMemoryBanksInThisWriteSession.Clear();
    }

    public int? ReadMemoryBankLayout(byte[] devicebytes)
    {
      // Skip and Take do not throw on a short image, so buffer may hold fewer than 128 bytes.
      byte[] buffer = devicebytes.Skip(RF_BLOCK_ADDRESS_SECTOR_1 * BYTES_PER_RF_BLOCK).Take(BYTES_PER_RF_SECTOR).ToArray();
      int headerVersion = buffer[HEADER_VERSION_ADDRESS];
      if (headerVersion > MAX_HEADER_VERSION)
        return null;
      // Only versions 4 and 5 can overflow sector 1, and version 5 is the only value above 4 left
      // after the version check. For example, a version 4 header declaring 25 banks (more than 19)
      // must read the rest through the indirection.
      if (headerVersion == 4 && buffer[MAX_NUMBER_OF_MEMORYBANKS_ADDRESS] > MAX_NUMBER_OF_MEMORYBANKS_SECTOR1)
      {
        if (!this.ReadIndirectedHeader(ref buffer, INDIRECTION_ADDRESS, INDIRECTION_BYTES_TO_READ_ADDRESS, MAX_HEADER_LENGTH_SECTOR_1, HEADER_MEMORYBANK_LENGTH, devicebytes))
          return null;
      }
      else if (headerVersion > 4 && buffer[MAX_NUMBER_OF_MEMORYBANKS_ADDRESS] > MAX_NUMBER_OF_MEMORYBANKS_SECTOR1_V5)
      {
        if (!this.ReadIndirectedHeader(ref buffer, INDIRECTION_ADDRESS_V5, INDIRECTION_BYTES_TO_READ_ADDRESS_V5, MAX_HEADER_LENGTH_SECTOR_1_V5, HEADER_MEMORYBANK_LENGTH_V5, devicebytes))
          return null;
      }
      // An unsupported version, such as 0, which passes the check above, surfaces as
      // NotSupportedException. Factory argument errors surface as ArgumentException, and both
      // become a null result.
      try
      {
        this.CreateMemoryBankHandler(buffer);
      }
      catch (ArgumentException)
      {
        return null;
      }
      catch (NotSupportedException)
      {
        return null;
      }
      return headerVersion;
    }

    public bool ValidateMultiOneDirtyBytes(out List<ushort> invalidMemorybankIds)
    {
      invalidMemorybankIds = new List<ushort>();
      // Without a parsed layout, the result is false with an empty list.
      if (this.NfcMemoryBankHandler == null)
        return false;
      List<ushort> invalidIds;
      bool isValid = this.NfcMemoryBankHandler.TryFindInvalidMemoryBanks(out invalidIds);
      if (invalidIds.Any())
        invalidMemorybankIds.AddRange(invalidIds);
      return isValid;
    }

    private void CreateMemoryBankHandler(byte[] receivedData)
    {
      // The sector 1 bank limit passed to the factory is 19 for versions 1 to 4 and 16 for version
      // 5.
      int maxNumberOfMemoryBanksSector1 = MAX_NUMBER_OF_MEMORYBANKS_SECTOR1;
      MemoryBankFactory memoryBankFactory;
      switch (receivedData[HEADER_VERSION_ADDRESS])
      {
        case 1:
          memoryBankFactory = new MemoryBankFactoryV1();
          break;
        case 2:
          memoryBankFactory = new MemoryBankFactoryV2();
          break;
        case 3:
          memoryBankFactory = new MemoryBankFactoryV3();
          break;
        case 4:
          memoryBankFactory = new MemoryBankFactoryV4();
          break;
        case 5:
          maxNumberOfMemoryBanksSector1 = MAX_NUMBER_OF_MEMORYBANKS_SECTOR1_V5;
          memoryBankFactory = new MemoryBankFactoryV5();
          break;
        default:
          throw new NotSupportedException();
      }
      this.NfcMemoryBankHandler = memoryBankFactory.Create(this._deviceNfcId, receivedData, maxNumberOfMemoryBanksSector1);
    }

    private byte[] ReadBytes(int addressToRead, int numberOfBytesToRead, byte[] devicebytes)
    {
      try
      {
        int byteOffset;
        // Reads whole 4-byte blocks covering the request, then trims the leading in-block offset
        // and any excess tail. Any failure becomes InvalidDataException, which
        // ReadIndirectedHeader turns into false.
        int blockAddress = AddressCalculator.GetBlockAddress(addressToRead, out byteOffset);
        int numberOfBlocks = AddressCalculator.GetNumberOfBlocks(byteOffset, numberOfBytesToRead);
        byte[] blockBytes = devicebytes.Skip(blockAddress * BYTES_PER_RF_BLOCK).Take(numberOfBlocks * BYTES_PER_RF_BLOCK).ToArray();
        return blockBytes.Skip(byteOffset).Take(numberOfBytesToRead).ToArray();
      }
      catch
      {
        throw new InvalidDataException();
      }
    }

    private bool TryGetIndirection(
      byte[] receivedData,
      int bytePerMemorybank,
      out int indirectionAddress,
      out int bytesToRead)
    {
      // Finds the last complete bank record. For example, 20 bytes with 7-byte records gives (2 -
      // 1) * 7 = 7. If that record starts with the indirection marker, its bytes at +2 and +4 give
      // the next address and length.
      int lastMemoryBankOffset = (receivedData.Length / bytePerMemorybank - 1) * bytePerMemorybank;
      if (receivedData[lastMemoryBankOffset] != ConstantValues.GetValue(13))
      {
        indirectionAddress = -1;
        bytesToRead = -1;
        return false;
      }
      indirectionAddress = receivedData[lastMemoryBankOffset + MEMORYBANK_INDIRECTION_ADDRESS_OFFSET];
      bytesToRead = receivedData[lastMemoryBankOffset + MEMORYBANK_INDIRECTION_BYTES_TO_READ_OFFSET];
      return true;
    }

    private bool ReadIndirectedHeader(
      ref byte[] buffer,
      int indirectionAddr,
      int indirectionBytesToReadAddr,
      int maxHeaderLengthSector1,
      int headerMemorybankLength,
      byte[] devicebytes)
    {
      // The two pointer bytes form a big-endian 16-bit address, so 0x01 0xCC gives 460. The stored
      // length includes a 3-byte record overhead that is not read, so 45 yields 42 bytes.
      int indirectionAddress = buffer[indirectionAddr] << 8 | buffer[indirectionAddr + 1];
      int bytesToRead = buffer[indirectionBytesToReadAddr];
      try
      {
        byte[] bytesFromDevice = this.ReadBytes(indirectionAddress, bytesToRead - MEMORYBANK_HEADER_OVERHEAD, devicebytes);
        // The sector 1 header is truncated to its fixed length before the chunk is appended, so
        // bank records stay contiguous.
        buffer = buffer.Take(maxHeaderLengthSector1).ToArray();
        buffer = buffer.Concat(bytesFromDevice).ToArray();
        // Each chunk whose last record is another indirection triggers a further read. That read
        // uses the address from ConstantValues.GetValue(37) and the record's length. The loop ends
        // at the first chunk without one.
        while (this.TryGetIndirection(bytesFromDevice, headerMemorybankLength, out indirectionAddress, out bytesToRead))
        {
          bytesFromDevice = this.ReadBytes(ConstantValues.GetValue(37), bytesToRead - MEMORYBANK_HEADER_OVERHEAD, devicebytes);
          buffer = buffer.Concat(bytesFromDevice).ToArray();
        }
        return true;
      }
      catch (InvalidDataException)
      {
        return false;
      }
    }

    private void UpdateOdmId(int headerVersion, byte[] bufferedDataStructure)
    {
      int odmId = 0;
      // For versions above 3, the ODM ID is the masked byte at offset 8. Older versions report 0.
      if (headerVersion > 3 && bufferedDataStructure.Length >= ODM_ID_ADDRESS_V4_V5)
        odmId = bufferedDataStructure[ODM_ID_ADDRESS_V4_V5] & ConstantValues.GetValue(27);
      this._deviceNfcId.SetOdmId(odmId);
    }
  }
}
