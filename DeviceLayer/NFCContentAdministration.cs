/*
 * Keeps a per-process cache of scanned NFC devices and reads, encrypts and writes their memory
 * banks using each device's in-memory byte image. Create parses each device's bytes and stores its
 * header metadata and bank dictionary in a static list. The query methods and the write-target
 * checks look devices up in that list by NFC id. Reads re-parse the bank layout through a reader
 * memory manager, cut each bank's bytes out of the image and pass them to AES encryption. Both
 * update methods queue hex-encoded block writes into a shared batch in a fixed order: dirty bits
 * set, payload blocks, dirty bits cleared, device dirty byte. They then send that batch in a
 * single ExecuteBatch call. Most methods catch every exception and return a partial result, null
 * or a failure response instead of throwing.
 */
using Common;
using NfcEepromFlashTool;
using Newtonsoft.Json;
using ReaderCommunication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceLayer
{
    /// <summary>
    /// Apart from the static device cache, every field is instance state that each layout read or
    /// write overwrites or appends to, so what a method sees depends on which methods of the same
    /// instance ran before it.
    /// </summary>
    public class NFCContentAdministration
    {
        private const int NUMBER_OF_DIRTY_BYTES = 4;
        private const String NFC_PROTOCOL = "NFC";
        /// <summary>
        /// Passed unchanged as the batch item address when the MultiOne dirty bytes are queued,
        /// whereas payload writes pass their byte address divided by four.
        /// </summary>
        private const int MO_DIRTY_BYTES_BLOCK_ADDRESS = 0x3F;
        /// <summary>
        /// Passed unchanged as the batch item address when the device dirty bytes are queued after
        /// the payload and MultiOne writes.
        /// </summary>
        private const int DIRTY_BYTES_BLOCK_ADDRESS = 0x21;
        /// <summary>
        /// Static, so the cache is shared by every instance. Create fills it, the Get methods and
        /// GetMemoryBanksToUpdate read it, and the two Remove/Clear methods empty it.
        /// </summary>
        private static List<INfcContentProperties> nfcContentDeviceList = new List<INfcContentProperties>();
        private DigitalTwin digitalTwin = new DigitalTwin();
        private AccessController accessController = new AccessController();
        /// <summary>
        /// Replaced by every layout read. Create reads it right after CreateMBList, and the
        /// offset-write overload looks up bank sizes in it.
        /// </summary>
        private NfcDataStructure _dataStructure;
        /// <summary>
        /// Set to the layout-read result by the update methods before GetMemoryBanksToUpdate reads
        /// it. Values above 5 make only banks with MemorybankProperties equal to 1 count as
        /// writable.
        /// </summary>
        private int? nfcheaderVersion = 0;
        private INfcMemoryManager _memoryManager;
        /// <summary>
        /// Every WriteDataToDeviceFileBytes overload appends to this list, and the update methods
        /// hand the whole list to ExecuteBatch, so items are sent in the order they were queued.
        /// </summary>
        private List<IBatch> batch = new List<IBatch>();
        private NfcMemoryBankHandler _nfcMemoryBankHandler;
        /// <summary>
        /// GetMemoryBanksToUpdate appends the bank keys to write here. The update methods pass this
        /// list to the dirty-bit helpers, and UpdateMemoryBanksAll loops over it.
        /// </summary>
        private List<ushort> _memoryBankList = new List<ushort>();
        /// <summary>
        /// Receives the ids of requested banks that exist but fail the writability check.
        /// UpdateMemoryBanksAll returns this list in its success response.
        /// </summary>
        private List<IMemoryBankAll> nonWritablembList = new List<IMemoryBankAll>();
        private NFCContentReader nfcContent = new NFCContentReader();

        #region GetMemoryBanks
        /// <summary>
        /// Create the digital twin, memory bank layout and metadata of each scanned device
        /// </summary>
        /// <param name="deviceInventory">scanned devices</param>
        /// <returns>devices</returns>
        public List<IDevice> Create(List<DeviceList> deviceInventory)
        {
            List<IDevice> devices = new List<IDevice>();
            try
            {
                foreach (var scannedDevice in deviceInventory)
                {
                    // The digital twin turns a scanned entry into an NFC id and a byte image. A
                    // null result or a null image skips the device, so it appears neither in the
                    // returned list nor in the cache.
                    var deviceBytes = digitalTwin.Create(scannedDevice);
                    if (deviceBytes == null || deviceBytes.fileBytes == null)
                    {
                        continue;
                    }
                    // Header parsing yields name, 12NC and software version. When it returns null,
                    // the cached entry has no metadata, and the Get methods that need metadata
                    // return null for that device.
                    NfcDeviceProperty headerDeviceInfo = new Device().ProcessHeaderData(deviceBytes.deviceNfcId, deviceBytes.fileBytes);
                    // Called for its side effect: it sets _dataStructure, which the Add below
                    // reads. This call must therefore stay between the header parse and the cache
                    // insert. Its returned property list is discarded.
                    CreateMBList(deviceBytes.deviceNfcId, deviceBytes.fileBytes);
                    DeviceMetadata deviceMetadata = null;
                    if (headerDeviceInfo != null)
                    {
                        deviceMetadata = new DeviceMetadata
                        {
                            deviceName = headerDeviceInfo.deviceName,
                            device12nc = headerDeviceInfo.device12nc,
                            deviceSwVersion = headerDeviceInfo.deviceSwVersion
                        };
                    }
                    // Removing any earlier entry before adding keeps at most one cache entry per
                    // NFC id, which the FirstOrDefault lookups elsewhere rely on.
                    RemoveNFCContentDeviceDetails(deviceBytes.deviceNfcId);
                    // MemoryBank is null when the layout read failed, because CreateMBList resets
                    // _dataStructure to null first.
                    nfcContentDeviceList.Add(new NfcContentProperties { DeviceNFCId = deviceBytes.deviceNfcId, DeviceMetadata = deviceMetadata, MemoryBank = _dataStructure?.MemoryBanks });
                    devices.Add(new NfcDevice { deviceNfcId = deviceBytes.deviceNfcId, deviceMetadata = deviceMetadata });
                }
            }
            catch
            {
                // An exception for one device stops the loop. Devices processed before it are
                // still returned and stay cached.
                return devices;
            }
            return devices;
        }

        /// <summary>
        /// ReadMemoryBankLayout returns a nullable int: null means the layout could not be read,
        /// and any value means success. The update methods keep that value as the header version.
        /// On failure, or when the layout has no banks, an empty list is returned.
        /// </summary>
        public List<IProperties> CreateMBList(string deviceId, byte[] devicebytes)
        {
            List<IProperties> deviceList = new List<IProperties>();
            int? memoryBankList;
            try
            {
                // Cleared first so that a failed read leaves null rather than the bank dictionary
                // of the previously parsed device, which Create would otherwise cache under the
                // wrong id.
                _dataStructure = null;
                var  nfcdetails = new DriverNfcId(deviceId);
                _memoryManager = new ReaderMemoryManager(nfcdetails);
                memoryBankList = _memoryManager.ReadMemoryBankLayout(devicebytes);

                if (memoryBankList !=null)
                {
                    // The handler and its data structure only become meaningful after a successful
                    // layout read, so both are taken inside the null check.
                    _nfcMemoryBankHandler = _memoryManager.NfcMemoryBankHandler;
                    _dataStructure = _nfcMemoryBankHandler.NfcDataStructure;

                    if (_dataStructure.MemoryBanks != null)
                    {
                        // Slices each bank's payload out of the same image that was just parsed,
                        // so keys and offsets match that image.
                        deviceList = CreateMbList(_dataStructure.MemoryBanks, devicebytes);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.StackTrace.ToString();
            }
            return deviceList;
        }
        /// <summary>
        /// Get the device memory banks whose dirty bytes are invalid
        /// </summary>
        /// <param name="deviceNfcId"></param>
        /// <returns>device corrupt memory banks</returns>
        public ICorruptDeviceMemoryBanks GetCorruptMemoryBanksList(string deviceNfcId)
        {
            // Stays null when the twin has no bytes for the id, the layout read fails, the bank
            // dictionary is null or any exception occurs.
            ICorruptDeviceMemoryBanks deviceData = null;
            try
            {
                // A missing twin entry makes the following dereference throw, and the catch then
                // returns null.
                var deviceBytes = digitalTwin.GetBytes(deviceNfcId);
                var nfcdetails = new DriverNfcId(deviceBytes.deviceNfcId);
                _memoryManager = new ReaderMemoryManager(nfcdetails);
                // The layout is re-read from the twin's current bytes rather than the cache, so
                // the dirty-byte check below runs on the latest image.
                var memoryBankLayout = _memoryManager.ReadMemoryBankLayout(deviceBytes.fileBytes);

                if (memoryBankLayout != null)
                {
                    _nfcMemoryBankHandler = _memoryManager.NfcMemoryBankHandler;
                    _dataStructure = _nfcMemoryBankHandler.NfcDataStructure;

                    if (_dataStructure.MemoryBanks != null)
                    {
                        var corruptData = new NfcCorruptDeviceMemoryBanks();

                        // Metadata and bank ids are reported only for devices that Create has
                        // cached with non-null metadata. Otherwise the returned object has its
                        // name, interface and bank list left unset.
                        if (nfcContentDeviceList != null && nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceNfcId).Count() > 0)
                        {
                            var deviceProperty = nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceNfcId).FirstOrDefault();

                            if (deviceProperty != null && deviceProperty.DeviceMetadata != null)
                            {
                                corruptData.deviceName = deviceProperty.DeviceMetadata.deviceName;
                                corruptData.device12nc = deviceProperty.DeviceMetadata.device12nc;
                                corruptData.deviceSwVersion = deviceProperty.DeviceMetadata.deviceSwVersion;
                                corruptData.@interface = "NFC";

                                var corruptBanks = new List<ICorruptMemoryBank>();
                                var invalidMemoryBankIds = new List<ushort>();
                                // The memory manager compares the MultiOne dirty bytes from the
                                // layout just read and returns the keys of banks it reports as
                                // invalid.
                                _memoryManager.ValidateMultiOneDirtyBytes(out invalidMemoryBankIds);

                                foreach (var invalidMemoryBankId in invalidMemoryBankIds)
                                {
                                    // Matches each invalid key against the dictionary, so keys not
                                    // present in the parsed layout produce no entry.
                                    foreach (var memoryBank in _dataStructure.MemoryBanks.Where(mb => mb.Key.Equals(invalidMemoryBankId)))
                                    {
                                        var corruptBank = new MemoryBankCorruptProperties()
                                        {
                                            memoryBankId = GetMemoryBankId(memoryBank.Key),
                                        };
                                        corruptBanks.Add(corruptBank);
                                    }
                                }
                                corruptData.memoryBanks = corruptBanks.ToList();
                            }
                        }
                        // Assigned even when the cache lookup found nothing, so callers can get a
                        // non-null object with no metadata and no bank list.
                        deviceData = corruptData;
                    }
                }
            }
            catch
            {
                return deviceData;
            }
            return deviceData;
        }
        /// <summary>
        /// Get the device memory banks
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns>device memory banks</returns>
        public IDeviceMemoryBanks GetSupportedMemoryBanksList(string deviceId)
        {
            // Reads only the cache filled by Create and never touches the device or its twin
            // bytes.
            INfcContentProperties deviceProperty = null;
            IDeviceMemoryBanks deviceData = null;
            try
            {

                var mbList = new List<IMemoryBank>();

                if (nfcContentDeviceList != null && nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceId).Count() > 0)
                {
                    deviceProperty = nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceId).FirstOrDefault();

                    if (deviceProperty != null && deviceProperty.DeviceMetadata != null)
                    {
                        // Bank ids and versions come from the cached dictionary in its enumeration
                        // order, with versions formatted as "v{minor}.{major}".
                        mbList = GetMbList(deviceProperty.MemoryBank);
                        deviceData = new NfcDeviceMemoryBanks()
                        {
                            deviceName = deviceProperty.DeviceMetadata.deviceName,
                            device12nc = deviceProperty.DeviceMetadata.device12nc,
                            deviceSwVersion = deviceProperty.DeviceMetadata.deviceSwVersion,
                            @interface = "NFC"
                        };
                        // Null results occur when the id is not cached or its metadata is null.
                        deviceData.memoryBanks = mbList.ToList();
                    }

                }
            }
            catch
            {
                return deviceData;
            }
            return deviceData;
        }

        /// <summary>
        /// Get the memory banks encrypted data
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="memoryBankId"></param>
        /// <returns>encrypted memory bank data</returns>
        public IDeviceAesProperty GetDataMBbyID(string deviceId, string memoryBankId)
        {
            // Builds the encrypted payload of one bank, addressed by its external id such as
            // "5-3".
            DeviceList deviceData;
            List<IProperties> memorybankList;
            IDeviceAesProperty outputProperty = null;
            try
            {
                var propertyList = new List<IAesPropertiesForGet>();

                var mbDetails = new List<IProperties>();
                deviceData = digitalTwin.GetBytes(deviceId);
                // Re-parses the twin's bytes so the payload reflects the current image, but the
                // metadata below still comes from the cache.
                memorybankList = CreateMBList(deviceId, deviceData.fileBytes);

                if (memorybankList != null && memorybankList.Count > 0)
                {
                    // Requires a cached entry. If that entry has null metadata, the initializer
                    // below throws before outputProperty is assigned, and null is returned.
                    if (nfcContentDeviceList != null && nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceId).Count() > 0)
                    {
                        var deviceProperty = nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceId).FirstOrDefault();

                        outputProperty = new NfcDeviceAesProperty
                        {
                            deviceName = deviceProperty.DeviceMetadata.deviceName,
                            device12nc = deviceProperty.DeviceMetadata.device12nc,
                            deviceSwVersion = deviceProperty.DeviceMetadata.deviceSwVersion,
                            @interface = "NFC",
                        };

                        // The requested id is compared with the strings GetMemoryBankId produced,
                        // so it must use the same form, for example "5-NA" for a bank without a
                        // version part.
                        var memoryDetails = memorybankList.FirstOrDefault(x => x.memoryBankId == memoryBankId && x.payload != null);
                        // An unknown id or a bank with no payload yields an object that holds only
                        // metadata, with no iv and no properties.
                        if (memoryDetails == null)
                            return outputProperty;
                        // Each bank is encrypted with the device id, bank id and version string as
                        // inputs alongside the payload, and the result carries the iv and
                        // ciphertext copied out below.
                        var encryptedMemoryBank = EncryptionandDecryption.AESEncryption(deviceId, memoryDetails.memoryBankId, memoryDetails.memoryBankVersion, memoryDetails.payload);

                        outputProperty.iv = encryptedMemoryBank.iv;

                        var props = new NfcAesPropertiesForGet()
                        {
                            memoryBankId = encryptedMemoryBank.memoryBankId,
                            ciphertext = encryptedMemoryBank.ciphertext,
                        };
                        propertyList.Add(props);
                        outputProperty.properties = propertyList;
                    }

                }
            }
            catch
            {
                return outputProperty;
            }
            return outputProperty;
        }

        /// <summary>
        /// Get the memory banks encrypted data
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="memoryBankIds"></param>
        /// <returns>encrypted memory banks data</returns>
        public IDeviceAesProperty GetDataMemoryBanks(string deviceId, List<string> memoryBankIds)
        {
            // Works like GetDataMBbyID but for several banks: a single "all", a single id or a
            // list of ids.
            DeviceList deviceData;
            List<IProperties> memorybankList;
            IEnumerable<IProperties> mbDetails;
            List<IAesPropertiesForGet> properties;
            AesRecord encryptedMemoryBank;
            IDeviceAesProperty outputProperty = null;
            try
            {
                properties = new List<IAesPropertiesForGet>();
                deviceData = digitalTwin.GetBytes(deviceId);
                memorybankList = CreateMBList(deviceId, deviceData.fileBytes);

                if (memorybankList != null && memorybankList.Count > 0)
                {
                    if (nfcContentDeviceList != null && nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceId).Count() > 0)
                    {
                        var deviceProperty = nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceId).FirstOrDefault();

                        outputProperty = new NfcDeviceAesProperty
                        {
                            deviceName = deviceProperty.DeviceMetadata.deviceName,
                            device12nc = deviceProperty.DeviceMetadata.device12nc,
                            deviceSwVersion = deviceProperty.DeviceMetadata.deviceSwVersion,
                            @interface = "NFC"
                        };

                        // Check if all memory banks get data, if so return all memory banks
                        if (memoryBankIds.Count == 1 && memoryBankIds[0].Trim().ToLower().Equals("all"))
                        {
                            // The "all" case also drops banks whose version string equals a
                            // resource value, so not every bank with a payload is returned.
                            mbDetails = memorybankList.Where(x => x.payload != null && x.memoryBankVersion != ResourceStrings.GetString(38299));
                        }
                        // if one memory bank id is given return that memory bank
                        else if (memoryBankIds.Count == 1)
                        {
                            string singleMemoryBankId = memoryBankIds[0];
                            mbDetails = memorybankList.Where(x => x.memoryBankId == singleMemoryBankId && x.payload != null).ToList();
                        }
                        // Else return all required memory banks
                        else
                        {
                            // Results follow the order of the parsed bank list, not of the
                            // request. A bank is included once even if its id is requested twice.
                            mbDetails = memorybankList.Where(x => x.payload != null && memoryBankIds.Any(y => y == x.memoryBankId)).ToList();
                        }
                        foreach (var memoryDetails in mbDetails)
                        {
                            encryptedMemoryBank = EncryptionandDecryption.AESEncryption(deviceId, memoryDetails.memoryBankId, memoryDetails.memoryBankVersion, memoryDetails.payload);
                            // Overwritten on each pass, so the returned iv is the one from the
                            // last encrypted bank.
                            outputProperty.iv = encryptedMemoryBank.iv;
                            var props = new NfcAesPropertiesForGet()
                            {
                                memoryBankId = encryptedMemoryBank.memoryBankId,
                                ciphertext = encryptedMemoryBank.ciphertext,
                            };
                            properties.Add(props);
                        }
                        // Set even when nothing matched, giving an empty list rather than null.
                        outputProperty.properties = properties;
                    }

                }
            }
            catch
            {
                return outputProperty;
            }
            return outputProperty;
        }

        /// <summary>
        /// Update device memory banks
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="deviceProperty"></param>
        /// <param name="memoryBankId"></param>
        /// <param name="mbversionandPayload"></param>
        /// <returns>update result</returns>
        public ResponseObject UpdateMbById(DeviceList deviceId, NfcDeviceAesPropertyForWrite deviceProperty, string memoryBankId, NfcProperties mbversionandPayload)
        {
            // Writes one bank identified by "id-version" into the device through the batched write
            // path.
            string resultString;
            // The id is split and parsed before the try block, so an id without a hyphen or with a
            // non-numeric first part throws to the caller instead of returning a failure response.
            resultString = memoryBankId.Split('-')[0];

            // The bank key packs the id into the bits above bit 9. For example, "5-3" gives 5 << 9
            // = 2560 and then 2560 + 3 = 2563, while "5-NA" stays at 2560.
            int originalId = ushort.Parse(resultString);
            originalId = originalId << 9;

            string mbVersion;
            resultString = memoryBankId.Split('-')[1];
            mbVersion = resultString;

            ResponseObject output = new ResponseObject();
            try
            {
                if (mbVersion != "NA")
                {
                    // A non-numeric version part throws here inside the try block and ends in the
                    // "Program Bundle execution Failed" response.
                    originalId = originalId + Convert.ToInt16(mbVersion);
                }
                var nfcdetails = new DriverNfcId(deviceId.deviceNfcId);

                _memoryManager = new ReaderMemoryManager(nfcdetails);
                var memoryBankList = _memoryManager.ReadMemoryBankLayout(deviceId.fileBytes);
                _nfcMemoryBankHandler = _memoryManager.NfcMemoryBankHandler;
                _dataStructure = _nfcMemoryBankHandler.NfcDataStructure;
                // Must run before GetMemoryBanksToUpdate, which decides writability from this
                // header version.
                nfcheaderVersion = memoryBankList;

                var iNfcReader = NFCReaderFactory.Instance.SetNFCReader(deviceId.peripheralType);

                // The unlock step runs before any write is queued, and its status is not checked.
                var accessStatus = accessController.UnlockWriteNFCContent(iNfcReader, deviceId.peripheralType);

                // A key above 65535 makes ushort.Parse throw. For example, id 128 shifts to 65536,
                // and the catch turns that into the failure response.
                if (_dataStructure.MemoryBanks.Where(memoryBank => memoryBank.Key == ushort.Parse(originalId.ToString())).Count() != 0)
                {
                    // Returns null when the key is not in the cached dictionary of this device,
                    // and the method then answers "Method not allowed".
                    var writeableBankList = GetMemoryBanksToUpdate(deviceId.deviceNfcId, mbversionandPayload);

                    if (writeableBankList != null && writeableBankList.Count > 0)
                    {
                        // The MultiOne dirty bits for the target banks are set and queued first,
                        // so the device marks those banks before their payload blocks arrive.
                        _nfcMemoryBankHandler.SetMultiOneDirtyBits(_memoryBankList);
                        var moBytes = _dataStructure.MultiOneDirtyBytes;

                        WriteDataToDeviceFileBytes(MO_DIRTY_BYTES_BLOCK_ADDRESS, moBytes.Length, moBytes);

                        KeyValuePair<ushort, MemoryBank> memoryBanks;
                        // For header versions above 5, only a bank with MemorybankProperties equal
                        // to 1 is chosen. A null header version compares as false and takes the
                        // plain key match.
                        if (memoryBankList > 5)
                        {
                            memoryBanks = _dataStructure.MemoryBanks.FirstOrDefault(memoryBank => memoryBank.Key == originalId && memoryBank.Value.MemorybankProperties == 1);
                        }
                        else
                        {
                            memoryBanks = _dataStructure.MemoryBanks.FirstOrDefault(memoryBank => memoryBank.Key == originalId);
                        }

                        int memoryBankSize;
                        // The payload length is derived from the major-version field. For example,
                        // 20 gives 15 bytes, while key 14 uses an offset of 2 instead of 5, giving
                        // 18.
                        memoryBankSize = memoryBanks.Value.MemoryBankMajorVersion - 5;
                        // If no bank matched, memoryBanks is the default pair with a null Value.
                        // Reading its fields throws, and the catch returns the failure response.
                        if (memoryBanks.Key == 14)
                        {
                            memoryBankSize = memoryBanks.Value.MemoryBankMajorVersion - 2;
                        }

                        // Payloads are refreshed from the image so the length check below compares
                        // against the bank's current size. Near the end of the image, Take can
                        // return fewer bytes.
                        memoryBanks.Value.Payloads = deviceId.fileBytes.Skip(memoryBanks.Value.MemoryAddressInLayout).Take(memoryBankSize).ToArray();

                        if (mbversionandPayload.payload != null)
                        {
                            var mbPayloadBytes = mbversionandPayload.payload;
                            // A full payload must have exactly the bank's length. No write is
                            // queued in that case, but the earlier dirty-bit write stays in the
                            // batch field.
                            if (mbPayloadBytes.Length != memoryBanks.Value.Payloads.Length)
                            {
                                return new ResponseObject { IsSuccess = false, Message = "Payload size invalid" };
                            }

                            // Queues the payload as 4-byte blocks starting at the bank's block
                            // index, padding a short last block with the image bytes that follow
                            // it.
                            WriteDataToDeviceFileBytes(memoryBanks.Value.MemoryAddressInLayout, mbPayloadBytes.Length, mbPayloadBytes, deviceId.fileBytes);
                        }
                        else if (mbversionandPayload.payloadWithOffset != null)
                        {
                            // Offset-based parts are merged into a copy of the image, and every
                            // touched block is queued. A null result means a part was empty, had
                            // offset 0 or ran out of range.
                            var writeBatch = WriteDataToDeviceFileBytes(memoryBanks.Value.MemoryAddressInLayout, mbversionandPayload.payloadWithOffset, memoryBankId, deviceId.fileBytes);
                            if (writeBatch == null)
                            {
                                return new ResponseObject { IsSuccess = false, Message = "Payload size invalid" };
                            }
                        }
                        else
                        {
                            return new ResponseObject { IsSuccess = false, Message = "Not support" };
                        }

                        // Clearing the MultiOne dirty bits is queued after the data, so the batch
                        // sends set, payload and clear in that order.
                        _nfcMemoryBankHandler.UnsetMultiOneDirtyBits(null, _memoryBankList);
                        var moDirtyBytes = _nfcMemoryBankHandler.NfcDataStructure.MultiOneDirtyBytes;
                        WriteDataToDeviceFileBytes(MO_DIRTY_BYTES_BLOCK_ADDRESS, moDirtyBytes.Length, moDirtyBytes);

                        // The device dirty byte is queued last of all.
                        _nfcMemoryBankHandler.SetDeviceDirtyBit(_memoryBankList);
                        var deviceDirtyBytes = _nfcMemoryBankHandler.NfcDataStructure.DeviceDirtyBytes;
                        WriteDataToDeviceFileBytes(DIRTY_BYTES_BLOCK_ADDRESS, deviceDirtyBytes.Length, deviceDirtyBytes);

                        // Sends every queued item in list order through the reader selected above.
                        var resultFlag = this.digitalTwin.ExecuteBatch(this.batch, deviceId, iNfcReader);

                        // When the batch fails, output keeps the default ResponseObject created
                        // before the try block, with no message.
                        if (resultFlag)
                        {
                            output = new ResponseObject { IsSuccess = true, Message = "MB Updated" };
                        }
                    }
                    else
                    {
                        output = new ResponseObject { IsSuccess = false, Message = "Method not allowed" };
                    }
                }
                else
                {
                    output = new ResponseObject { IsSuccess = false, Message = "Method not allowed" };
                }
            }
            catch
            {
                return output = new ResponseObject { IsSuccess = false, Message = "Program Bundle execution Failed" };
            }
            return output;
        }

        /// <summary>
        /// Update memory banks set value
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="deviceProperty"></param>
        /// <param name="memoryBanksLists"></param>
        /// <returns>update result</returns>
        public ResponseObject UpdateMemoryBanksAll(DeviceList deviceId, NfcDeviceAesPropertyForWrite deviceProperty, List<NfcProperties> memoryBanksLists)
        {
            try
            {
                var nfcdetails = new DriverNfcId(deviceId.deviceNfcId);
                _memoryManager = new ReaderMemoryManager(nfcdetails);

                var memoryBankList = _memoryManager.ReadMemoryBankLayout(deviceId.fileBytes);
                _nfcMemoryBankHandler = _memoryManager.NfcMemoryBankHandler;
                _dataStructure = _nfcMemoryBankHandler.NfcDataStructure;
                // Must be set before GetMemoryBanksToUpdate, which reads it to decide which banks
                // are writable.
                nfcheaderVersion = memoryBankList;

                var iNfcReader = NFCReaderFactory.Instance.SetNFCReader(deviceId.peripheralType);

                var accessStatus = accessController.UnlockWriteNFCContent(iNfcReader, deviceId.peripheralType);

                // Fills _memoryBankList with every requested key that exists and is writable. A
                // requested id missing from the cached dictionary makes it return null, which
                // leads to "Method not allowed".
                var writeableBankList = GetMemoryBanksToUpdate(deviceId.deviceNfcId, memoryBanksLists);

                if (writeableBankList != null && writeableBankList.Count > 0)
                {
                    // A single MultiOne set write covering all target banks precedes all payload
                    // blocks in the batch.
                    _nfcMemoryBankHandler.SetMultiOneDirtyBits(_memoryBankList);
                    var moBytes = _dataStructure.MultiOneDirtyBytes;

                    WriteDataToDeviceFileBytes(MO_DIRTY_BYTES_BLOCK_ADDRESS, moBytes.Length, moBytes);

                    // Iterates the keys collected by GetMemoryBanksToUpdate, not the request list,
                    // so banks rejected as non-writable are never written.
                    foreach (var updateMemoryBank in _memoryBankList)
                    {
                        KeyValuePair<ushort, MemoryBank> memoryBanks;
                        if (memoryBankList > 5)
                        {
                            memoryBanks = _dataStructure.MemoryBanks.FirstOrDefault(memoryBank => memoryBank.Key == updateMemoryBank && memoryBank.Value.MemorybankProperties == 1);
                        }
                        else
                        {
                            memoryBanks = _dataStructure.MemoryBanks.FirstOrDefault(memoryBank => memoryBank.Key == updateMemoryBank);
                        }

                        int memoryBankSize;
                        // Same size rule as in UpdateMbById: the major-version field minus 5, or
                        // minus 2 for key 14.
                        memoryBankSize = memoryBanks.Value.MemoryBankMajorVersion - 5;
                        if (memoryBanks.Key == 14)
                        {
                            memoryBankSize = memoryBanks.Value.MemoryBankMajorVersion - 2;
                        }

                        memoryBanks.Value.Payloads = deviceId.fileBytes.Skip(memoryBanks.Value.MemoryAddressInLayout).Take(memoryBankSize).ToArray();

                        // Converts the key back to its external id so it can be matched with the
                        // request entry, for example 2563 to "5-3".
                        var mbId = GetMemoryBankId(updateMemoryBank);

                        // If no request entry has exactly that id string, convertedMb is null, the
                        // next line throws, and the catch returns "Memory banks write execution
                        // Failed".
                        var convertedMb = memoryBanksLists.Where(mbLists => mbLists.memoryBankId == mbId).FirstOrDefault();

                        if (convertedMb.payload != null)
                        {
                            // One wrong-sized payload aborts the whole call before the batch is
                            // executed, but blocks already queued for earlier banks stay in the
                            // batch field.
                            if (convertedMb.payload.Length != memoryBanks.Value.Payloads.Length)
                            {
                                return new ResponseObject { IsSuccess = false, Message = "Payload size invalid" };
                            }

                            WriteDataToDeviceFileBytes(memoryBanks.Value.MemoryAddressInLayout, convertedMb.payload.Length, convertedMb.payload, deviceId.fileBytes);
                        }
                        else if (convertedMb.payloadWithOffset != null)
                        {
                            var _batch = WriteDataToDeviceFileBytes(memoryBanks.Value.MemoryAddressInLayout, convertedMb.payloadWithOffset, mbId, deviceId.fileBytes);
                            if (_batch == null)
                            {
                                return new ResponseObject { IsSuccess = false, Message = "Payload size invalid" };
                            }
                        }
                        else
                        {
                            return new ResponseObject { IsSuccess = false, Message = "Not supported" };
                        }
                    }

                    // Clears the MultiOne bits for all written banks in one queued write after
                    // every payload block.
                    _nfcMemoryBankHandler.UnsetMultiOneDirtyBits(null, _memoryBankList);
                    var moDirtyBytes = _nfcMemoryBankHandler.NfcDataStructure.MultiOneDirtyBytes;
                    WriteDataToDeviceFileBytes(MO_DIRTY_BYTES_BLOCK_ADDRESS, moDirtyBytes.Length, moDirtyBytes);

                    _nfcMemoryBankHandler.SetDeviceDirtyBit(_memoryBankList);
                    var deviceDirtyBytes = _nfcMemoryBankHandler.NfcDataStructure.DeviceDirtyBytes;
                    WriteDataToDeviceFileBytes(DIRTY_BYTES_BLOCK_ADDRESS, deviceDirtyBytes.Length, deviceDirtyBytes);

                    // Everything queued so far is sent in one batch through the selected reader.
                    var resultFlag = this.digitalTwin.ExecuteBatch(this.batch, deviceId, iNfcReader);

                    if (resultFlag)
                    {
                        // A success response still lists the ids that GetMemoryBanksToUpdate
                        // judged non-writable.
                        return new ResponseObject { IsSuccess = true, Message = "Memory Banks updated except these banks in the list.", memorybankIds = nonWritablembList };
                    }
                }
                else
                {
                    return new ResponseObject { IsSuccess = false, Message = "Method not allowed" };
                }
            }
            catch
            {
                return new ResponseObject { IsSuccess = false, Message = "Memory banks write execution Failed" };
            }

            // Reached only when ExecuteBatch returns false, giving an empty response with no
            // message.
            return new ResponseObject();

        }

        /// <summary>
        /// Remove device details from runtime variables
        /// </summary>
        /// <param name="deviceNfcId"></param>
        public void RemoveNFCContentDeviceDetails(string deviceNfcId)
        {
            INfcContentProperties deviceProperty;
            // Removes the first entry with this id. Create keeps at most one entry per id, so this
            // removes the entry completely.
            deviceProperty = nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceNfcId).FirstOrDefault();
            if (deviceProperty != null)
            {
                nfcContentDeviceList.Remove(deviceProperty);
            }
        }

        /// <summary>
        /// Clear updated NFC resource details
        /// </summary>
        public void ClearNFCContentDeviceDetails()
        {
            // Empties the static cache for every instance. Later lookups fail until Create runs
            // again.
            nfcContentDeviceList.Clear();
        }

        public String DisConnectReader(IEnumerable<IPeripheralProperty> peripheralProperties)
        {
            try
            {
                string reader = null;
                IPeripheralProperty peripheralProperty;
                // Only the first peripheral is used. An empty sequence throws here, and the catch
                // returns null.
                peripheralProperty = peripheralProperties.ToList()[0];
                // Maps the peripheral type to one of two reader keys through a literal and
                // resource strings.
                if (peripheralProperty.peripheralType == "Magewell_1"
                    || peripheralProperty.peripheralType == ResourceStrings.GetString(38496)
                    || peripheralProperty.peripheralType == ResourceStrings.GetString(38520)
                    || peripheralProperty.peripheralType == ResourceStrings.GetString(38512)
                    || peripheralProperty.peripheralType == ResourceStrings.GetString(38472))
                {
                    reader = "FEIG";
                }
                else if (peripheralProperty.peripheralType == "Peak_1"
                    || peripheralProperty.peripheralType == ResourceStrings.GetString(38495))
                {
                    reader = "ST";
                }
                // Any type that matches neither group leaves reader null, and the factory is
                // called with null.
                var iNfcReader = NFCReaderFactory.Instance.SetNFCReader(reader);
                var result = nfcContent.DisConnectReader(iNfcReader);
                return result;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Get memory banks to update
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="memoryBanksToUpdate"></param>
        /// <returns>memory bank keys to update</returns>
        private List<ushort> GetMemoryBanksToUpdate(string deviceId, NfcProperties memoryBanksToUpdate)
        {
            String[] resultKeyArray;
            string resultKey = null;
            string mbVersion =null;
            try
            {
                // A device that is not cached skips every check and returns _memoryBankList as it
                // already is.
                var nfcDevice = nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceId).FirstOrDefault();
                if (nfcDevice != null)
                {
                    var memoryKeyIndex = memoryBanksToUpdate;
                    int convertedMb;

                    resultKeyArray = memoryKeyIndex.memoryBankId.Split('-');
                    resultKey = resultKeyArray[0];
                    mbVersion = resultKeyArray[1];
                    // Same packing as in UpdateMbById, for example "5-3" becomes 2563. The parse
                    // throws on malformed ids, and the catch returns the list unchanged.
                    convertedMb = ushort.Parse(resultKey) << 9;
                    if (mbVersion != "NA")
                    {
                        convertedMb = convertedMb + Convert.ToInt16(mbVersion);
                    }
                    // No bank with that key returns null, which the caller reports as "Method not
                    // allowed".
                    var memorybanks = nfcDevice.MemoryBank.Where(x => x.Key == convertedMb);
                    if (memorybanks.Count() != 0)
                    {
                        KeyValuePair<ushort, MemoryBank> memoryBank;
                        // Above header version 5, a bank must have MemorybankProperties equal to
                        // 1. Otherwise the bank exists but is recorded as non-writable.
                        if (nfcheaderVersion > 5)
                        {
                            memoryBank = nfcDevice.MemoryBank.Where(x => x.Key == convertedMb && x.Value.MemorybankProperties == 1).FirstOrDefault();
                            // FirstOrDefault on key/value pairs gives a default pair whose Value
                            // is null, and that is how no match is detected.
                            if (memoryBank.Value == null)
                            {
                                var nonWritableMemoryBank = new MemoryBankAll()
                                {
                                    memoryBankId = memoryKeyIndex.memoryBankId,
                                };

                                nonWritablembList.Add(nonWritableMemoryBank);
                            }

                        }
                        else
                        {
                            memoryBank = nfcDevice.MemoryBank.Where(x => x.Key == convertedMb).FirstOrDefault();
                            if (memoryBank.Value == null)
                            {
                                var nonWritableMemoryBank = new MemoryBankAll()
                                {
                                    memoryBankId = memoryKeyIndex.memoryBankId,
                                };

                                nonWritablembList.Add(nonWritableMemoryBank);
                            }
                        }

                        if (memoryBank.Value != null)
                        {
                            // Only banks that passed the check are added. Rejected ones appear
                            // only in nonWritablembList.
                            this._memoryBankList.Add(memoryBank.Key);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                return this._memoryBankList;
            }
            catch
            {
                return this._memoryBankList;
            }
        }

        /// <summary>
        /// Get memory banks to update
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="memoryBanksToUpdate"></param>
        /// <returns>memory bank keys to update</returns>
        private List<ushort> GetMemoryBanksToUpdate(string deviceId, IEnumerable<NfcProperties> memoryBanksToUpdate)
        {
            String[] resultKeyArray;
            string resultKey = null;
            string mbVersion = null;
            try
            {
                var nfcDevice = nfcContentDeviceList.Where(x => x.DeviceNFCId == deviceId).FirstOrDefault();
                if (nfcDevice != null)
                {
                    // Orders requests by id string, highest first, then puts entries with a null
                    // payload before those with one. The keys are appended in that order.
                    var memoryKeyIndex = memoryBanksToUpdate.OrderByDescending(x => x.memoryBankId).ThenBy(x => x.payload != null);

                    foreach (var mbLists in memoryKeyIndex)
                    {
                        int convertedMb;

                        resultKeyArray = mbLists.memoryBankId.Split('-');
                        resultKey = resultKeyArray[0];
                        mbVersion = resultKeyArray[1];
                        convertedMb = ushort.Parse(resultKey) << 9;
                        if (mbVersion != "NA")
                        {
                            convertedMb = convertedMb + Convert.ToInt16(mbVersion);
                        }

                        var memorybanks = nfcDevice.MemoryBank.Where(x => x.Key == convertedMb);
                        if (memorybanks.Count() != 0)
                        {
                            KeyValuePair<ushort, MemoryBank> memoryBank;
                            if (nfcheaderVersion > 5)
                            {
                                memoryBank = nfcDevice.MemoryBank.Where(x => x.Key == convertedMb && x.Value.MemorybankProperties == 1).FirstOrDefault();
                                if (memoryBank.Value == null)
                                {
                                    var nonWritableMemoryBank = new MemoryBankAll()
                                    {
                                        memoryBankId = mbLists.memoryBankId,
                                    };

                                    nonWritablembList.Add(nonWritableMemoryBank);
                                }
                            }
                            else
                            {
                                memoryBank = nfcDevice.MemoryBank.Where(x => x.Key == convertedMb).FirstOrDefault();
                                if (memoryBank.Value == null)
                                {
                                    var nonWritableMemoryBank = new MemoryBankAll()
                                    {
                                        memoryBankId = mbLists.memoryBankId,
                                    };

                                    nonWritablembList.Add(nonWritableMemoryBank);
                                }
                            }

                            if (memoryBank.Value != null)
                            {
                                this._memoryBankList.Add(memoryBank.Key);
                            }
                        }
                        else
                        {
                            // One unknown id makes the whole call return null, even if the other
                            // ids were valid.
                            return null;
                        }
                    }
                }
                return this._memoryBankList;
            }
            catch
            {
                return this._memoryBankList;
            }
        }

        #region privateHelperMethods
        /// <summary>
        /// Write buffer array into device memory bank
        /// </summary>
        /// <param name="address"></param>
        /// <param name="length"></param>
        /// <param name="bytes"></param>
        /// <returns>batch</returns>
        private List<IBatch> WriteDataToDeviceFileBytes(int address, int length, byte[] bytes)
        {
            try
            {
                // length only sets the builder's starting capacity. The loop below always encodes
                // the entire array.
                StringBuilder attributeString = new StringBuilder(length * 2);
                int i = 0;
                while (i < bytes.Length)
                {
                    byte b = bytes[i];
                    // Each byte becomes two uppercase hex digits, for example 10 becomes "0A".
                    attributeString.AppendFormat("{0:X2}", b);
                    i = i + 1;
                }
                var batchinput = new BatchProperties
                {
                    batchItemAddress = address,
                    batchItemPayload = attributeString.ToString(),
                };
                batch.Add(batchinput);
            }
            catch
            {
                // A null bytes array throws, and the batch is returned without a new item.
                return batch;
            }
            return batch;
        }

        /// <summary>
        /// Write buffer array into device memory bank
        /// </summary>
        /// <param name="address"></param>
        /// <param name="length"></param>
        /// <param name="bytes"></param>
        /// <param name="deviceBytes"></param>
        /// <returns>batch</returns>
        private List<IBatch> WriteDataToDeviceFileBytes(int address, int length, byte[] bytes, byte[] deviceBytes)
        {
            try
            {
                int i;
                int batchAddress;
                int batchAddress2;
                int byteAddress;
                byte[] fillBytes;
                byte[] blockBytes;
                // Byte addresses become block indices by integer division, for example byte 40
                // becomes block 10.
                int startAddress = address / 4;

                // A block index above 65535 makes ushort.Parse throw, and the batch is returned
                // without new items.
                batchAddress = ushort.Parse(startAddress.ToString());
                batchAddress2 = batchAddress + length / 4;
                // Rounds the block count up. For example, length 6 at byte 40 spans block 10 up to
                // but not including block 12, so two blocks are queued.
                if (length / 4 * 4 != length)
                {
                    batchAddress2 += 1;
                }
                i = 0;
                fillBytes = new byte[4];

                while (batchAddress < batchAddress2)
                {
                    byteAddress = batchAddress * 4;
                    // Takes the next up to 4 payload bytes. Only the last block can be shorter.
                    blockBytes = bytes.Skip(i).Take(4).ToArray();

                    // A short last block is padded with the image bytes that follow it, so every
                    // queued block is 4 bytes. For example, 2 payload bytes at block 11 take image
                    // bytes 46 and 47.
                    if (blockBytes.Length == 1)
                    {
                        byteAddress += 1;
                        fillBytes = deviceBytes.Skip(byteAddress).Take(3).ToArray();
                    }
                    if (blockBytes.Length == 2)
                    {
                        byteAddress += 2;
                        fillBytes = deviceBytes.Skip(byteAddress).Take(2).ToArray();
                    }
                    if (blockBytes.Length == 3)
                    {
                        byteAddress += 3;
                        fillBytes = deviceBytes.Skip(byteAddress).Take(1).ToArray();
                    }

                    var attributeString = new StringBuilder(blockBytes.Length * 2);

                    foreach (var bVal in blockBytes)
                    {
                        attributeString.AppendFormat("{0:X2}", bVal);
                    }
                    // Padding is appended only for short blocks. Full blocks carry payload bytes
                    // only.
                    if (blockBytes.Length < 4)
                    {
                        foreach (var b in fillBytes)
                        {
                            attributeString.AppendFormat("{0:X2}", b);
                        }
                    }

                    var batchinput = new BatchProperties
                    {
                        batchItemAddress = batchAddress,
                        batchItemPayload = attributeString.ToString(),
                    };
                    batch.Add(batchinput);

                    batchAddress += 1;
                    i += 4;
                }
                return batch;
            }
            catch
            {
                return batch;
            }
        }

        /// <summary>
        /// Write payload parts at their offsets into device memory bank
        /// </summary>
        /// <param name="address"></param>
        /// <param name="memoryBanksLists"></param>
        /// <param name="mbId"></param>
        /// <param name="deviceBytes"></param>
        /// <returns>batch</returns>
        private List<IBatch> WriteDataToDeviceFileBytes(int address, IEnumerable<IPayloadWithOffset> memoryBanksLists, string mbId, byte[] deviceBytes)
        {
            try
            {
                int startAddress = address / 4;
                int batchStartAddress = ushort.Parse(startAddress.ToString());
                // ToArray makes a copy, so the caller's image is not changed. Edits from earlier
                // parts stay in the copy and appear in later blocks that share bytes with them.
                deviceBytes = deviceBytes.ToArray();


                String[] resultString;
                resultString = mbId.Split('-');
                // Rebuilds the bank key from the id string. For example, "5-3" gives 2563.
                int originalShiftValue = int.Parse(resultString[0]) << 9;
                if (resultString[1] != "NA")
                {
                    originalShiftValue = originalShiftValue + Convert.ToInt16(resultString[1]);
                }
                // When no bank has that key, result.Value is null. The first size read then
                // throws, and the catch returns null.
                var result = _dataStructure.MemoryBanks.FirstOrDefault(x => x.Key == originalShiftValue);

                foreach (var mbLists in memoryBanksLists)
                {
                    if (mbLists.data != null)
                    {
                        //Validate data content and whether dirty bit updated or not. If dirty bit not updated the memory bank not writtable.
                        if (mbLists.data.Length != 0)
                        {
                            if (mbLists.memoryBankParameterOffset != 0)
                            {
                                int currentOffset = 0;
                                // The offset in the request is measured from a point 4 bytes
                                // before the bank payload, so this subtraction turns it into a
                                // payload index.
                                int offsetInMemoryBank = mbLists.memoryBankParameterOffset - 4;
                                // Sets the highest allowed payload index. The id "1900" uses 5
                                // instead of 4 for the offset and 5 instead of 6 for the limit.
                                int halt = result.Value.MemoryBankMajorVersion - 6;
                                if (mbId == "1900")
                                {
                                    offsetInMemoryBank = mbLists.memoryBankParameterOffset - 5;
                                    halt = result.Value.MemoryBankMajorVersion - 5;
                                }
                                int position = offsetInMemoryBank;

                                foreach (var memoryBank in mbLists.data)
                                {
                                    // Each written byte must stay within index 0 to halt. For
                                    // example, with major-version field 20 the limit is 14, and
                                    // offset 6 starts at index 2, so 13 bytes fit and 14 bytes
                                    // return null.
                                    if (position >= 0 && position <= halt)
                                    {
                                        // Writes into the copy only. The device receives these
                                        // bytes through the blocks queued below.
                                        deviceBytes[address + offsetInMemoryBank + currentOffset] = memoryBank;
                                    }
                                    else
                                    {
                                        return null;
                                    }

                                    position += 1;
                                    currentOffset += 1;
                                }

                                //MO generation start
                                int startMOAddress = address + offsetInMemoryBank;
                                int startMOBatchAddress = startMOAddress / 4;
                                int startMOByteAddress = startMOBatchAddress * 4;

                                int endMOAddress = address + offsetInMemoryBank + currentOffset - 1;
                                int endMOBatchAddress = endMOAddress / 4;

                                while (startMOBatchAddress <= endMOBatchAddress)
                                {
                                    // Each touched block is queued with all 4 of its current bytes
                                    // from the copy, so untouched neighbouring bytes are rewritten
                                    // with their image values.
                                    byte[] Mobytes = deviceBytes.Skip(startMOByteAddress).Take(4).ToArray();
                                    var attributeString = new StringBuilder(Mobytes.Length * 2);
                                    foreach (var bVal in Mobytes)
                                    {
                                        attributeString.AppendFormat("{0:X2}", bVal);
                                    }
                                    string payload = attributeString.ToString();

                                    var moinput = new BatchProperties
                                    {
                                        batchItemAddress = startMOBatchAddress,
                                        batchItemPayload = payload,
                                    };
                                    batch.Add(moinput);

                                    startMOBatchAddress += 1;
                                    startMOByteAddress += 4;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                return batch;
            }
            catch
            {
                // Any exception, including a missing bank key, returns null rather than the batch.
                return null;
            }
        }

        /// <summary>
        /// Create Memory Banks File Bytes as properties list
        /// </summary>
        /// <param name="memoryBanks"></param>
        /// <param name="devicebytes"></param>
        /// <returns>memory bank properties</returns>
        private List<IProperties> CreateMbList(Dictionary<ushort, MemoryBank> memoryBanks, byte[] devicebytes)
        {
            List<IProperties> memoryBankList = new List<IProperties>();

            try
            {
                foreach (var memoryBank in memoryBanks)
                {
                    int mbFileSize;

                    // The same size rule is used when writing: the major-version field minus 5, or
                    // minus 2 for key 14. For example, 20 gives 15 bytes.
                    mbFileSize = memoryBank.Value.MemoryBankMajorVersion - 5;
                    if (memoryBank.Key == 14)
                    {
                        mbFileSize = memoryBank.Value.MemoryBankMajorVersion - 2;
                    }
                    // Skip and Take never throw on a short image. Instead they return fewer bytes,
                    // or none.
                    var mbBytes = devicebytes.Skip(memoryBank.Value.MemoryAddressInLayout).Take(mbFileSize).ToArray();

                    var mbProperty = new NfcProperties()
                    {
                        memoryBankId = GetMemoryBankId(memoryBank.Key),
                        memoryBankVersion = string.Format("{0}.{1}", memoryBank.Value.MemoryBankMinorVersion, memoryBank.Value.MemoryBankMajorVersion),
                        payload = mbBytes,
                    };
                    memoryBankList.Add(mbProperty);
                }
            }
            catch
            {
                // An exception stops the loop and returns the banks converted so far.
                return memoryBankList;
            }
            return memoryBankList;
        }

        /// <summary>
        /// Create Memory Banks name abstract as memory bank id list
        /// </summary>
        /// <param name="memoryBanks"></param>
        /// <returns>memory bank id list</returns>
        private List<IMemoryBank> GetMbList(Dictionary<ushort, MemoryBank> memoryBanks)
        {
            List<IMemoryBank> memoryBankList = new List<IMemoryBank>();
            try
            {
                foreach (var memoryBank in memoryBanks)
                {
                    var mbProperty = new MemoryBankProperties();
                    mbProperty.memoryBankId = GetMemoryBankId(memoryBank.Key);
                    // Unlike CreateMbList, this adds a "v" prefix, for example "v1.20".
                    mbProperty.memoryBankVersion = string.Format("v{0}.{1}", memoryBank.Value.MemoryBankMinorVersion, memoryBank.Value.MemoryBankMajorVersion);
                    memoryBankList.Add(mbProperty);
                }
                return memoryBankList;
            }
            catch
            {
                return memoryBankList;
            }
        }

        /// <summary>
        /// Convert memory bank key to memory bank id
        /// </summary>
        /// <param name="memoryBank"></param>
        /// <returns>memory bank id</returns>
        private String GetMemoryBankId(ushort memoryBank)
        {
            try
            {
                // The upper bits give the id, for example 2563 >> 9 = 5.
                var shiftValue = memoryBank >> 9;

                var covertValue = shiftValue << 9;
                // The low 9 bits give the version. For example, 2563 - 2560 = 3. When the
                // shifted-back value is 0, the key is subtracted from itself, so the version is 0.
                var subValue = Convert.ToInt32(memoryBank - (covertValue > 0 ? covertValue : (int)memoryBank));
                // A version of 0 becomes "NA". Ids below 4 keep the whole key in the id part: 2563
                // gives "5-3", 2560 gives "5-NA", 1538 gives "1538-2" and 14 gives "14-NA".
                var mb = (shiftValue < 4 ? memoryBank.ToString() : shiftValue.ToString()) + (subValue > 0 ? "-" + subValue.ToString() : "-NA");

                return mb;
            }
            catch
            {
                // On any exception an empty string is returned, which matches no requested id.
                return String.Empty;
            }
        }
        #endregion
    }
}
