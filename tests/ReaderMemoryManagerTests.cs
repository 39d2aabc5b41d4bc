using System.Collections.Generic;
using System.Linq;
using ReaderCommunication;
using Xunit;

namespace DirectConfig.Tests
{
    /// <summary>
    /// Parses hand-built sector images without a reader.
    /// </summary>
    public class ReaderMemoryManagerTests
    {
        /// <summary>
        /// Sectors are 128 bytes long, so sector 1 starts at byte 128.
        /// </summary>
        private const int SECTOR_1 = 128;

        /// <summary>
        /// Device bytes whose sector 1 holds a header of the layout version with the memory banks
        /// (id, properties, address, major, minor) at the places its protocol reads them from
        /// </summary>
        internal static byte[] DeviceBytes(int version, params (int id, byte properties, int address, byte major, byte minor)[] banks)
        {
            byte[] bytes = new byte[512];
            byte[] sector = new byte[128];
            sector[1] = (byte)version;
            // V1 keeps the bank count at byte 16, the later versions at byte 3.
            sector[version == 1 ? 16 : 3] = (byte)banks.Length;
            for (int i = 0; i < banks.Length; i++)
            {
                var bank = banks[i];
                if (version == 1)
                {
                    // V1 entries are 15 bytes apart. Bank 1's id bytes sit at 30 and 34, its
                    // address at 23 and 35.
                    int[] places = { 15, 19, 8, 20, 21, 22 };
                    byte[] values = { (byte)(bank.id >> 8), (byte)bank.id, (byte)(bank.address >> 8), (byte)bank.address, bank.major, bank.minor };
                    for (int p = 0; p < places.Length; p++)
                    {
                        sector[i * 15 + places[p]] = values[p];
                    }
                    continue;
                }

                // the header filter drops the device dirty bytes (4 to 7) before the memory banks are parsed
                int entry = i * (version == 5 ? 19 : 15) + 21 + 4;
                sector[entry] = (byte)(bank.id >> 8);
                sector[entry + 1] = bank.properties;
                sector[entry + 3] = (byte)(bank.address >> 8);
                sector[entry + 4] = (byte)bank.address;
                sector[entry + 5] = bank.major;
                sector[entry + 6] = bank.minor;
                if (version == 5)
                {
                    sector[entry + 9] = (byte)bank.id;
                }
            }

            // All MultiOne dirty bytes at 124 to 127 set to 0xFF count as valid.
            new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }.CopyTo(sector, 124);
            sector.CopyTo(bytes, SECTOR_1);
            return bytes;
        }

        private static NfcDataStructure Parse(byte[] bytes, int expectedVersion, out ReaderMemoryManager manager)
        {
            manager = new ReaderMemoryManager(new DriverNfcId("E0040150A1B2C3D4"));
            // The returned value is the layout version, and it is null for an unknown version.
            Assert.Equal(expectedVersion, manager.ReadMemoryBankLayout(bytes));
            return manager.NfcMemoryBankHandler.NfcDataStructure;
        }

        private static string Describe(NfcDataStructure structure)
        {
            // Note that the minor version comes before the major. An empty dirty-bit field means
            // the bank has no dirty bit.
            return string.Join(" ", structure.MemoryBanks.Select(mb => $"{mb.Key:X4}@{mb.Value.MemoryAddressInLayout}:{mb.Value.MemoryBankMinorVersion}.{mb.Value.MemoryBankMajorVersion}/{mb.Value.IndexInLayout}/{mb.Value.DirtyBitIndex}"));
        }

        [Fact]
        public void EachLayoutVersionYieldsItsMemoryBanks()
        {
            // V1: the id has a high and a low byte, every memory bank has a dirty bit
            Assert.Equal("3A01@256:2.29/0/0 2000@300:1.21/1/1",
                Describe(Parse(DeviceBytes(1, (0x3A01, 0, 256, 29, 2), (0x2000, 0, 300, 21, 1)), 1, out _)));

            // V2 and V3: the id is the high byte only
            Assert.Equal("3A00@256:2.29/0/0 2000@300:1.21/1/1",
                Describe(Parse(DeviceBytes(2, (0x3A00, 0, 256, 29, 2), (0x2000, 0, 300, 21, 1)), 2, out _)));
            Assert.Equal("3A00@256:2.29/0/0",
                Describe(Parse(DeviceBytes(3, (0x3A00, 0, 256, 29, 2)), 3, out _)));

            // V4: only the memory banks flagged writable get a dirty bit, counted among them
            Assert.Equal("0000@256:0.29/0/ 3A00@280:2.13/1/0 4000@288:0.9/2/1",
                Describe(Parse(DeviceBytes(4, (0, 0, 256, 29, 0), (0x3A00, 1, 280, 13, 2), (0x4000, 1, 288, 9, 0)), 4, out _)));

            // V5: ids with a high byte of 28 or 29 get their low byte too
            Assert.Equal("1C01@256:1.13/0/0 1E00@264:0.13/1/",
                Describe(Parse(DeviceBytes(5, (0x1C01, 1, 256, 13, 1), (0x1E00, 0, 264, 13, 0)), 5, out _)));
        }

        [Fact]
        public void IndirectedHeaderIsReadFromItsByteAddress()
        {
            // V4 with 20 memory banks: the header as parsed (sector 1 without the device dirty bytes) goes on at byte 0x101
            byte[] header = new byte[124 + 189];
            header[1] = 4;
            header[3] = 20;
            for (int i = 0; i < 20; i++)
            {
                // The high id byte is i + 1 and the address low byte is i * 4, so bank 19 is
                // 0x1400 at 76.
                header[i * 15 + 21] = (byte)(i + 1);
                header[i * 15 + 25] = (byte)(i * 4);
            }
            header[116] = 0x01; // indirection address 0x0101 and 189 + 3 bytes to read, at 120 to 122 of sector 1
            header[117] = 0x01;
            header[118] = 192;
            byte[] bytes = new byte[512];
            // Rebuilds sector 1 by putting 4 zero device dirty bytes back at 4 to 7.
            header.Take(4).Concat(new byte[4]).Concat(header.Skip(4).Take(120)).ToArray().CopyTo(bytes, SECTOR_1);
            // 0x101 is byte 257.
            header.Skip(124).ToArray().CopyTo(bytes, 0x101);

            var memoryBanks = Parse(bytes, 4, out _).MemoryBanks;
            Assert.Equal(20, memoryBanks.Count);
            Assert.Equal(76, memoryBanks[0x1400].MemoryAddressInLayout);
        }

        [Fact]
        public void UnknownLayoutVersionGivesNoLayout()
        {
            var manager = new ReaderMemoryManager(new DriverNfcId("E0040150A1B2C3D4"));
            // Versions 0 and 6 both give null.
            Assert.Null(manager.ReadMemoryBankLayout(DeviceBytes(6)));
            Assert.Null(manager.ReadMemoryBankLayout(DeviceBytes(0)));
        }

        [Fact]
        public void DirtyBitsAreSetUnsetAndJudged()
        {
            // The first two banks are writable, with dirty bits 0 and 1. The third bank has no
            // dirty bit.
            byte[] bytes = DeviceBytes(4, (0x2000, 1, 256, 13, 0), (0x3A00, 1, 264, 13, 0), (0x4000, 0, 272, 13, 0));
            NfcDataStructure structure = Parse(bytes, 4, out ReaderMemoryManager manager);
            NfcMemoryBankHandler handler = manager.NfcMemoryBankHandler;

            Assert.True(manager.ValidateMultiOneDirtyBytes(out List<ushort> invalid));
            Assert.Empty(invalid);

            // setting the dirty bit of 0x3A00 (dirty bit 1) before a write clears it and makes the bank invalid, the lock bit follows the count
            Assert.Equal(ResultValue.Success, handler.SetMultiOneDirtyBits(new List<ushort> { 0x3A00 }).Result);
            Assert.Equal(new byte[] { 0x7F, 0xFF, 0xFF, 0xFD }, structure.MultiOneDirtyBytes);
            Assert.False(manager.ValidateMultiOneDirtyBytes(out invalid));
            Assert.Equal(new ushort[] { 0x3A00 }, invalid);

            // unsetting it after the write makes all valid again
            handler.UnsetMultiOneDirtyBits(null, new List<ushort> { 0x3A00 });
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, structure.MultiOneDirtyBytes);
            Assert.True(manager.ValidateMultiOneDirtyBytes(out invalid));

            // a memory bank without a dirty bit can't be marked
            Assert.Equal(ResultValue.DirtyBitError, handler.SetMultiOneDirtyBits(new List<ushort> { 0x4000 }).Result);

            // the device dirty bit is the memory bank's index in the layout, counted from the last byte
            handler.SetDeviceDirtyBit(new List<ushort> { 0x3A00 });
            // Layout index 1 is bit 1 of the last byte, 0x02.
            Assert.Equal(new byte[] { 0, 0, 0, 0x02 }, structure.DeviceDirtyBytes);

            // a wrong lock bit makes every memory bank invalid
            structure.MultiOneDirtyBytes = new byte[] { 0xFF, 0xFF, 0xFF, 0xFE };
            Assert.False(manager.ValidateMultiOneDirtyBytes(out invalid));
            // Every bank counts as invalid, including 0x4000, which has no dirty bit.
            Assert.Equal(structure.MemoryBankIds, invalid);
        }
    }
}
