/*
 * Tests the device collection's read and write paths for memory banks against a simulated NFC tag
 * read through the FEIG reader. Each test starts from the sample tag image, and the constructor
 * loads the device inventory into a shared DeviceCollection. Requests are built the way a client
 * builds them: each bank's JSON is AES-encrypted with the shared Key and an IV derived from the
 * configuration id and 12NC. Results are checked both through the collection's own decrypted reads
 * and through raw tag bytes via TagBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Common;
using DeviceLayer;
using NfcEepromFlashTool;
using ReaderCommunication.ReaderInterop;
using Xunit;

namespace DirectConfig.Tests
{
    public class DeviceCollectionTests
    {
        /// <summary>
        /// AES key used as its ASCII bytes; sixteen characters give a 128-bit key, shared by
        /// Encrypt and both Decrypt overloads.
        /// </summary>
        private const string Key = "!A%D*G-KaPdSgVkY";
        private const string Uid = TagImage.SampleUid;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh collection whose
        /// inventory the constructor has already read.
        /// </summary>
        private readonly DeviceCollection devices = new DeviceCollection();
        private readonly List<IPeripheralProperty> feig;

        public DeviceCollectionTests()
        {
            TagImage.Use();
            feig = Peripherals(TagImage.FeigDeviceId);
            // Reads the inventory so the later calls on `devices` that look up Uid find the
            // device.
            devices.GetDeviceInventories(feig, "nfc", "True");
        }

        internal static List<IPeripheralProperty> Peripherals(params string[] ids)
        {
            // Keeps only the NFC peripheral types whose peripheralId is among the given ids, so
            // the collection talks to just those readers.
            return new PeripheralProperties("nfc").GetPeripheralTypes(true).Where(p => ids.Contains(p.peripheralId)).ToList();
        }

        /// <summary>
        /// A write request as a client makes it: the memory banks' JSON encrypted with the IV of configuration id and 12NC
        /// </summary>
        internal static NfcDeviceAesPropertyForWrite Request(string device12nc, params (string memoryBankId, string json)[] banks)
        {
            var request = new NfcDeviceAesPropertyForWrite { deviceName = "Xitanium 40W", device12nc = device12nc, deviceSwVersion = "1.7", metadata = new NfcAesmetadata { configurationID = "config-1" } };
            // The IV is the first 16 bytes of SHA-256 over "config-1-" plus the 12NC, e.g.
            // "config-1-929002898906"; a request built with another 12NC carries another IV.
            byte[] iv = new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes("config-1-" + device12nc)).Take(16).ToArray();
            request.iv = Convert.ToBase64String(iv);
            request.properties = banks.Select(b => new NfcAesProperties { memoryBankId = b.memoryBankId, ciphertext = Encrypt(b.json, iv) }).ToList();
            return request;
        }

        private static string Encrypt(string text, byte[] iv)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            // Padding is off, so the plaintext is zero-filled up to a whole 16-byte block: 20
            // bytes become (20 + 15) / 16 * 16 = 32.
            Array.Resize(ref plain, (plain.Length + 15) / 16 * 16);
            using (Aes aes = Aes.Create())
            {
                aes.Padding = PaddingMode.None;
                return Convert.ToBase64String(aes.CreateEncryptor(Encoding.ASCII.GetBytes(Key), iv).TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        internal static string Decrypt(IDeviceAesProperty data, int index)
        {
            // Decrypts the ciphertext of the bank at the given position in properties, using the
            // response's own IV.
            return Decrypt(data.iv, data.properties.ElementAt(index).ciphertext);
        }

        internal static string Decrypt(string iv, string ciphertext)
        {
            using (Aes aes = Aes.Create())
            {
                byte[] cipher = Convert.FromBase64String(ciphertext);
                return Encoding.UTF8.GetString(aes.CreateDecryptor(Encoding.ASCII.GetBytes(Key), Convert.FromBase64String(iv)).TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static byte[] TagBytes(int address, int count)
        {
            INFCReader reader = NFCReaderFactory.Instance.SetNFCReader("FEIG");
            reader.NFC_SelectReader(TagImage.FeigDeviceId);
            reader.ReadUID();
            new NFCContentReader().ReadBytes(reader);
            // Reads the whole tag into the static Devicebytes, then slices it by byte address;
            // block n starts at byte 4 * n, so block 70 is byte 280.
            return NFCContentReader.Devicebytes.Skip(address).Take(count).ToArray();
        }

        [Fact]
        public void DevicesOnTheReaderAreListedWithTheirHeader()
        {
            IDevice device = Assert.Single(devices.GetDeviceInventories(feig, "nfc", "True"));
            Assert.Equal(Uid, device.deviceNfcId);
            Assert.Equal(new[] { "Xitanium 40W", "929002898906", "1.7" }, new[] { device.deviceMetadata.deviceName, device.deviceMetadata.device12nc, device.deviceMetadata.deviceSwVersion });
        }

        [Fact]
        public void SupportedAndCorruptMemoryBanks()
        {
            IDeviceMemoryBanks supported = devices.GetSupportedMemoryBanksList(feig, Uid);
            Assert.Equal("Xitanium 40W", supported.deviceName);
            // Lists each bank with its version in layout order; 50-NA is supported here even
            // though the "all" read leaves it out.
            Assert.Equal("0-NA v0.29,16-NA v1.21,29-NA v2.13,40-NA v0.17,45-NA v1.9,50-NA v0.5", string.Join(",", supported.memoryBanks.Select(mb => mb.memoryBankId + " " + mb.memoryBankVersion)));

            ICorruptDeviceMemoryBanks corrupt = devices.GetCorruptMemoryBanksList(feig, Uid);
            Assert.Equal("929002898906", corrupt.device12nc);
            // 40-NA is the bank whose MultiOne dirty bit is cleared in the sample image, which is
            // why the write tests later see it stay unset.
            Assert.Equal(new[] { "40-NA" }, corrupt.memoryBanks.Select(mb => mb.memoryBankId));
        }

        [Fact]
        public void MemoryBanksAreReadEncrypted()
        {
            IDeviceAesProperty one = devices.GetDataMBbyID(feig, Uid, "29-NA");
            // Read data comes back with an IV that is the UID's UTF-8 bytes in Base64, not the IV
            // of any request.
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(Uid)), one.iv);
            // Decrypted read data has the form "CDX" + bank version + "_" + the bank's bytes
            // joined by spaces + "MULTIPASS".
            Assert.Equal("CDX2.13_32 33 34 35 36 37 38 39MULTIPASS", Decrypt(one, 0));

            // "all" leaves out the empty memory bank
            IDeviceAesProperty all = devices.GetDataMemoryBanks(feig, Uid, new List<string> { "all" });
            Assert.Equal(new[] { "0-NA", "16-NA", "29-NA", "40-NA", "45-NA" }, all.properties.Select(p => p.memoryBankId));
            // Index 4 of the "all" list is 45-NA, whose four bytes are 64 to 67.
            Assert.Equal("CDX1.9_64 65 66 67MULTIPASS", Decrypt(all, 4));

            IDeviceAesProperty list = devices.GetDataMemoryBanks(feig, Uid, new List<string> { "45-NA", "16-NA", "99-NA" });
            // The result follows layout order, not request order, and the unknown id 99-NA is
            // dropped.
            Assert.Equal(new[] { "16-NA", "45-NA" }, list.properties.Select(p => p.memoryBankId));

            // An id the layout doesn't know yields a response whose properties are null.
            Assert.Null(devices.GetDataMBbyID(feig, Uid, "99-NA").properties);
        }

        [Fact]
        public void OneMemoryBankIsWrittenWholeAndAtOffsets()
        {
            string payload = string.Join(",", Enumerable.Range(0xA0, 16));
            ResponseObject response = devices.UpdateMbById(feig, Uid, "16-NA", Request("929002898906", ("16-NA", "\"payload\":[" + payload + "]")));
            Assert.Equal("MB Updated", response.Message);
            Assert.True(response.IsSuccess);

            // the tag and the digital twin hold the new content; the neighbour is untouched
            Assert.Equal(Enumerable.Range(0xA0, 16).Select(b => (byte)b).Concat(new byte[] { 0x20, 0x21 }), TagBytes(280, 18));
            Assert.Equal("CDX1.21_" + payload.Replace(",", " ") + "MULTIPASS", Decrypt(devices.GetDataMBbyID(feig, Uid, "16-NA"), 0));

            // device dirty bit of layout index 1 set; the MultiOne dirty bit of 16-NA (0) ends set, 40-NA's (2) stays unset
            Assert.Equal(new byte[] { 0, 0, 0, 0x02 }, TagBytes(132, 4));
            // MultiOne dirty bytes sit at 252 to 255; 0xFB leaves bit 2 (40-NA) clear while bit 0
            // (16-NA) ends set after the write.
            Assert.Equal(new byte[] { 0x7F, 0xFF, 0xFF, 0xFB }, TagBytes(252, 4));
            Assert.Equal(new[] { "40-NA" }, devices.GetCorruptMemoryBanksList(feig, Uid).memoryBanks.Select(mb => mb.memoryBankId));

            response = devices.UpdateMbById(feig, Uid, "16-NA", Request("929002898906", ("16-NA", "\"payloadWithOffset\":[{\"memoryBankParameterOffset\":6,\"data\":[1,2,3,4]}]")));
            Assert.Equal("MB Updated", response.Message);
            // memoryBankParameterOffset counts four bytes ahead of the bank's data, so offset 6
            // lands on byte 2 of the bank (tag byte 282).
            Assert.Equal(new byte[] { 0xA0, 0xA1, 1, 2, 3, 4, 0xA6 }, TagBytes(280, 7));

            // data at offsets out of the memory bank is refused: neither the tag nor what is read of the device changes
            byte[] tag = TagBytes(256, 64);
            var read = devices.GetDataMemoryBanks(feig, Uid, new List<string> { "all" }).properties.Select(p => p.ciphertext).ToList();
            foreach (int offset in new[] { 2, 18 })
            {
                // With that four-byte lead, offset 2 falls before the bank, and offset 18 with
                // three bytes runs to byte 16 of a 16-byte bank; both are refused.
                response = devices.UpdateMbById(feig, Uid, "16-NA", Request("929002898906", ("16-NA", "\"payloadWithOffset\":[{\"memoryBankParameterOffset\":" + offset + ",\"data\":[1,2,3]}]")));
                Assert.Equal("Payload size invalid", response.Message);
            }
            Assert.Equal(tag, TagBytes(256, 64));
            Assert.Equal(read, devices.GetDataMemoryBanks(feig, Uid, new List<string> { "all" }).properties.Select(p => p.ciphertext));

            // a memory bank whose id carries a version
            TagImage.UseChanged(("3A 01 00 01 28", "3B 01 00 01 28"));
            var versioned = new DeviceCollection();
            versioned.GetDeviceInventories(feig, "nfc", "True");
            response = versioned.UpdateMbById(feig, Uid, "29-256", Request("929002898906", ("29-256", "\"payloadWithOffset\":[{\"memoryBankParameterOffset\":5,\"data\":[1,2]}]")));
            Assert.Equal("MB Updated", response.Message);
            // Offset 5 lands on byte 1 of the bank at 296, so tag bytes 297 and 298 change and 296
            // and 299 keep their sample values.
            Assert.Equal(new byte[] { 0x20, 1, 2, 0x23 }, TagBytes(296, 4));
        }

        [Fact]
        public void WritePasswordComesFromNfcUtility()
        {
            INFCReader reader = NFCReaderFactory.Instance.SetNFCReader("FEIG");
            reader.NFC_SelectReader(TagImage.FeigDeviceId);
            reader.ReadUID();
            // Returns 0 when the tag takes the write password, as it does with the default.
            Assert.Equal(0, new AccessController().UnlockWriteNFCContent(reader, "FEIG"));
            try
            {
                // With this environment variable set to a key the tag doesn't take, unlocking
                // fails; the finally block clears it so other tests keep the default password.
                Environment.SetEnvironmentVariable("NFCUTILITY_CORRECT_KEY_4_BYTE", "00000000");
                Assert.NotEqual(0, new AccessController().UnlockWriteNFCContent(reader, "FEIG"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("NFCUTILITY_CORRECT_KEY_4_BYTE", null);
            }
        }

        [Fact]
        public void SeveralMemoryBanksAreWritten()
        {
            ResponseObject response = devices.UpdateMemoryBanksAll(feig, Uid, Request("929002898906",
                ("29-NA", "\"payload\":[9,8,7,6,5,4,3,2]"),
                ("40-NA", "\"payload\":[1,1,1,1,2,2,2,2,3,3,3,3]")));
            Assert.True(response.IsSuccess);
            // On success no bank ids are reported back.
            Assert.Empty(response.memorybankIds);
            // 29-NA (8 bytes at 296) and 40-NA (12 bytes right after it) are written in one
            // request.
            Assert.Equal(new byte[] { 9, 8, 7, 6, 5, 4, 3, 2, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3 }, TagBytes(296, 20));
            Assert.Equal("CDX0.17_1 1 1 1 2 2 2 2 3 3 3 3MULTIPASS", Decrypt(devices.GetDataMBbyID(feig, Uid, "40-NA"), 0));

            // memory banks of 11 and 1 bytes: their last block is filled up with the device's bytes
            TagImage.UseChanged(("01 30 11 00", "01 30 10 00"), ("01 3C 09 01", "01 3C 06 01"));
            var sized = new DeviceCollection();
            sized.GetDeviceInventories(feig, "nfc", "True");
            response = sized.UpdateMemoryBanksAll(feig, Uid, Request("929002898906", ("40-NA", "\"payload\":[1,2,3,4,5,6,7,8,9,10,11]"), ("45-NA", "\"payload\":[12]")));
            Assert.True(response.IsSuccess);
            // Writes go by whole 4-byte blocks, so byte 315 keeps 0x3B after 40-NA's 11 bytes, and
            // bytes 317 to 319 keep 0x41 to 0x43 after 45-NA's single byte.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 0x3B, 12, 0x41, 0x42, 0x43 }, TagBytes(304, 16));
        }

        [Fact]
        public void WritesAreRefused()
        {
            // The request's 12NC differs from the device's in its last digit, so both write paths
            // reject it before writing.
            Assert.Equal("Device info invalid", devices.UpdateMbById(feig, Uid, "29-NA", Request("929002898907", ("29-NA", "\"payload\":[1,2,3,4,5,6,7,8]"))).Message);
            Assert.Equal("Device info invalid", devices.UpdateMemoryBanksAll(feig, Uid, Request("929002898907", ("29-NA", "\"payload\":[1,2,3,4,5,6,7,8]"))).Message);

            var request = Request("929002898906", ("29-NA", "\"payload\":[1,2,3,4,5,6,7,8]"));
            // "AAAA" decodes to three bytes, less than one AES block, so decryption fails.
            request.properties.First().ciphertext = "AAAA";
            Assert.Equal("CANNOT DECRYPT", devices.UpdateMbById(feig, Uid, "29-NA", request).Message);
            Assert.Equal("CANNOT DECRYPT", devices.UpdateMemoryBanksAll(feig, Uid, request).Message);

            request = Request("929002898906", ("29-NA", "\"payload\":[1,2,3,4,5,6,7,8]"));
            // Replacing the IV makes it differ from the one the device derives for this
            // configuration and 12NC.
            request.iv = Convert.ToBase64String(new byte[16]);
            Assert.Equal("IV OF PAYLOAD DONT MATCH", devices.UpdateMbById(feig, Uid, "29-NA", request).Message);

            // a memory bank with neither payload nor payloadWithOffset is refused, and the banks beside it aren't written
            Assert.Equal("Not supported", devices.UpdateMemoryBanksAll(feig, Uid, Request("929002898906", ("29-NA", "\"payload\":[1,2,3,4,5,6,7,8]"), ("40-NA", "\"data\":[1]"))).Message);

            // Bytes 296 to 299 still hold the sample values, so none of the refused requests wrote
            // to the tag.
            Assert.Equal(new byte[] { 0x20, 0x21, 0x22, 0x23 }, TagBytes(296, 4));
        }
    }
}
