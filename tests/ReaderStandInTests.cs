/*
 * Tests the FEIG and ST reader paths of the NFC content reader against tag images held in files.
 * As the tests show, each reader takes its image from its own environment variable, FEIG_TAG_IMAGE
 * or CR95HF_TAG_IMAGE, so the two tags stay apart. Main selects a reader and reads the UID into a
 * static field, and ReadBytes fills the static Devicebytes snapshot. WriteBytes and ReadBlock work
 * on 4-byte blocks.
 */
using System;
using System.IO;
using System.Linq;
using NfcEepromFlashTool;
using ReaderCommunication.ReaderInterop;
using Xunit;

namespace DirectConfig.Tests
{
    public class ReaderStandInTests
    {
        public ReaderStandInTests()
        {
            TagImage.Use();
        }

        [Theory]
        [InlineData("FEIG", TagImage.FeigDeviceId)]
        [InlineData("ST", "ST")]
        public void ReaderReadsAndWritesTheTag(string reader, string id)
        {
            // Main with "/r" and "/id" selects the reader, reads the tag and returns 0, setting
            // the static DevicenfcReaderUid.
            Assert.Equal(0, NFCContentReader.Main(new[] { "/r", reader, "/id", id }));
            Assert.Equal(TagImage.SampleUid, NFCContentReader.DevicenfcReaderUid);

            INFCReader nfcReader = NFCReaderFactory.Instance.SetNFCReader(reader);
            var content = new NFCContentReader();
            Assert.Equal(0, content.ReadBytes(nfcReader));
            Assert.Equal(TagImage.SampleMemory(), NFCContentReader.Devicebytes);

            // Block 70 covers bytes 280 to 283 of the tag.
            Assert.True(content.WriteBytes(nfcReader, 70, "A1B2C3D4"));
            Assert.Equal("A1B2C3D4", nfcReader.ReadBlock(70));
            // Devicebytes is a snapshot, so the tag is read again to see the write there.
            Assert.Equal(0, content.ReadBytes(nfcReader));
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4 }, NFCContentReader.Devicebytes.Skip(280).Take(4));

            // the tag takes its write password only
            Assert.Equal(0, nfcReader.PresentPassword("02", "5A3C96E1"));
            Assert.NotEqual(0, nfcReader.PresentPassword("02", "00000000"));

            // with the tag gone, reads fail
            Environment.SetEnvironmentVariable(reader == "ST" ? "CR95HF_TAG_IMAGE" : "FEIG_TAG_IMAGE", "/nonexistent/tag.txt");
            Assert.Equal(-1, content.ReadBytes(nfcReader));
            if (reader == "ST")
            {
                Assert.Equal(-1, CR95HF_DLL.NFC_ReadBlocks("0046", "01"));
            }
        }

        [Fact]
        public void EachReaderHoldsItsOwnTag()
        {
            // A second tag image, differing from the sample only in its UID, is given to the ST
            // reader so each reader can be shown to keep its own tag.
            string second = Path.Combine(Path.GetTempPath(), "tag-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(second, File.ReadAllText(TagImage.Sample).Replace("uid " + TagImage.SampleUid, "uid E004015011223344"));
            Environment.SetEnvironmentVariable("CR95HF_TAG_IMAGE", second);
            var content = new NFCContentReader();

            Assert.Equal(0, NFCContentReader.Main(new[] { "/r", "FEIG", "/id", TagImage.FeigDeviceId }));
            Assert.True(content.WriteBytes(NFCReaderFactory.Instance.SetNFCReader("FEIG"), 70, "A1B2C3D4"));
            Assert.Equal(0, NFCContentReader.Main(new[] { "/r", "ST", "/id", "ST" }));
            Assert.Equal("E004015011223344", NFCContentReader.DevicenfcReaderUid);
            Assert.True(content.WriteBytes(NFCReaderFactory.Instance.SetNFCReader("ST"), 70, "11223344"));

            // each write stays on its reader's tag after the other reader was used
            Assert.Equal(0, NFCContentReader.Main(new[] { "/r", "FEIG", "/id", TagImage.FeigDeviceId }));
            Assert.Equal("A1B2C3D4", NFCReaderFactory.Instance.SetNFCReader("FEIG").ReadBlock(70));
            Assert.Equal(0, NFCContentReader.Main(new[] { "/r", "ST", "/id", "ST" }));
            Assert.Equal("11223344", NFCReaderFactory.Instance.SetNFCReader("ST").ReadBlock(70));
        }

        [Fact]
        public void UnknownReaderFails()
        {
            Assert.False(((INFCReader)new NFCReaderFEIG()).NFC_SelectReader("0BADCAFE"));
            // a reader that can't be selected reads no tag, though another reader was selected before
            Assert.Equal(0, NFCContentReader.Main(new[] { "/r", "FEIG", "/id", TagImage.FeigDeviceId }));
            // After an earlier successful select, selecting an unknown id still makes Main return
            // -1 rather than reading the earlier tag.
            Assert.Equal(-1, NFCContentReader.Main(new[] { "/r", "FEIG", "/id", "0BADCAFE" }));
            // each scan lists the readers afresh
            Assert.Equal(new[] { "FEIG ID CPR30-USB" }, FEUSB_DLL.sFeigReaderNames);
            Assert.Equal(-1, NFCContentReader.Main(new[] { "/r", "PCSC", "/id", "0BADCAFE" }));
            // An argument list with "/reader" and no "/id" returns -3, a code distinct from a
            // failed select.
            Assert.Equal(-3, NFCContentReader.Main(new[] { "/reader", "FEIG" }));
        }

        [Fact]
        public void BothReadersAreListed()
        {
            var readers = DllImport.GetAvailableNfcReaders(true);
            // Each reader is listed by name, unique id and type.
            Assert.Equal(new[] { "FEIG " + TagImage.FeigDeviceId + " Feig", "ST ST St" }, readers.Select(r => r.ReaderName + " " + r.UniqueId + " " + r.Type));
        }
    }
}
