/*
 * Wraps an NFC content administrator and a digital twin to expose memory-bank creation, lookup and
 * encrypted writes for devices. The read methods pass straight through to the administrator. The
 * two update methods first load the device's stored EEPROM bytes from the digital twin and parse
 * the header memory bank from them. They refuse to write unless the device name, 12nc and software
 * version sent with the request equal those parsed values. Each ciphertext is then AES-decrypted,
 * wrapped into JSON and deserialized into memory-bank properties, which go with the request to the
 * administrator for the write. Failures come back as a ResponseObject with IsSuccess false rather
 * than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace DeviceLayer
{
    /// <summary>
    /// Device Content
    /// </summary>
    public class Device
    {
        #region Device Contents
       
        /// <summary>
        /// Shared by every public method: the reads, the header parsing and both writes all go
        /// through this one instance.
        /// </summary>
        private readonly NFCContentAdministration nfcContent = new NFCContentAdministration();
        /// <summary>
        /// Source of the stored EEPROM bytes that both update methods read before validating the
        /// header.
        /// </summary>
        private DigitalTwin digitalTwin = new DigitalTwin();

        /// <summary>
        /// To create device content with reference to scanned device list
        /// </summary>
        /// <param name="deviceInventory"></param>
        /// <returns></returns>
        public List<IDevice> Create(List<DeviceList> deviceInventory)
        {
            // Delegates directly; like the other read methods below, this layer adds no validation
            // or error handling.
            return nfcContent.Create(deviceInventory);
        }

        /// <summary>
        /// To get corrupt Memory Banks list
        /// </summary>
        /// <param name="deviceNfcId"></param>
        /// <returns></returns>
        public ICorruptDeviceMemoryBanks GetCorruptMemoryBanksList(string deviceNfcId)
        {
            return nfcContent.GetCorruptMemoryBanksList(deviceNfcId);
        }

        /// <summary>
        /// Get Memory Bank List For Commission
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public IDeviceMemoryBanks GetSupportedMemoryBanksList(string deviceId)
        {
            return nfcContent.GetSupportedMemoryBanksList(deviceId);
        }

        /// <summary>
        /// To get MB data from memory banks
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="memoryBankId"></param>
        /// <returns></returns>
        public IDeviceAesProperty GetDataMBbyID(string deviceId, string memoryBankId)
        {
            return nfcContent.GetDataMBbyID(deviceId, memoryBankId);
        }

        /// <summary>
        /// To get data of the given memory banks
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="memoryBankIds"></param>
        /// <returns></returns>
        public IDeviceAesProperty GetDataMemoryBanks(string deviceId, List<string> memoryBankIds)
        {
            return nfcContent.GetDataMemoryBanks(deviceId, memoryBankIds);
        }

        /// <summary>
        /// To update memory bank with reference to memoryBankid
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="deviceProperty"></param>
        /// <param name="memoryBankId"></param>
        /// <returns></returns>
        public ResponseObject UpdateMbById(DeviceList deviceId, NfcDeviceAesPropertyForWrite deviceProperty, string memoryBankId)
        {
            try
            {
                bool isWriteHeaderNoted;
                // Fetches the stored EEPROM image for the tag and copies its bytes onto the
                // caller's DeviceList, so the object later passed to the administrator's write
                // carries the twin's bytes.
                DeviceList EepromDataPayload = digitalTwin.GetBytes(deviceId.deviceNfcId);
                deviceId.fileBytes = EepromDataPayload.fileBytes;
                // If parsing yields null, ValidHeader throws inside its own try and returns false,
                // so the request is rejected below.
                NfcDeviceProperty headerDeviceInfo = ProcessHeaderData(deviceId.deviceNfcId, EepromDataPayload.fileBytes);
                isWriteHeaderNoted = ValidHeader(headerDeviceInfo, deviceProperty);
                NfcProperties nfcPayload = null;
                if (!isWriteHeaderNoted)
                {
                    return new ResponseObject() { IsSuccess = false, Message = ResourceStrings.GetString(38061) };
                }

                // Only the first entry of properties is decrypted, using that entry's own
                // memoryBankId; the memoryBankId argument is only forwarded to the write. An empty
                // properties list makes FirstOrDefault return null, and the resulting exception is
                // caught at the end.
                AesforDecrypte decryptedData = EncryptionandDecryption.AESDecrypt(deviceProperty.properties.FirstOrDefault().ciphertext, deviceProperty, deviceProperty.properties.FirstOrDefault().memoryBankId);

                // The decryptor reports failure through its text, and either of these two resource
                // strings is passed back to the caller as the message.
                if (decryptedData.decryptedtext == ResourceStrings.GetString(38073) || decryptedData.decryptedtext == ResourceStrings.GetString(38045))
                {
                    return new ResponseObject() { IsSuccess = false, Message = decryptedData.decryptedtext };
                }
                else
                {
                    // The decrypted text is placed between two fixed resource strings before being
                    // parsed as JSON into NfcProperties.
                    var payload = ResourceStrings.GetString(38113) + decryptedData.decryptedtext + ResourceStrings.GetString(38143);
                    NfcProperties deserializeObj = JsonConvert.DeserializeObject<NfcProperties>(payload);

                    if (deserializeObj != null)
                    {
                        // Exactly one payload form is kept: when payload is absent,
                        // payloadWithOffset is used; otherwise payload is used and any
                        // payloadWithOffset is dropped.
                        if (deserializeObj.payload is null)
                        {
                            nfcPayload = new NfcProperties()
                            {
                                memoryBankId = decryptedData.memoryBankId,
                                memoryBankVersion = deserializeObj.memoryBankVersion,
                                payloadWithOffset = deserializeObj.payloadWithOffset
                            };
                        }
                        else
                        {
                            nfcPayload = new NfcProperties()
                            {
                                memoryBankId = decryptedData.memoryBankId,
                                memoryBankVersion = deserializeObj.memoryBankVersion,
                                payload = deserializeObj.payload
                            };

                        }
                    }
                    else
                    {
                        return new ResponseObject() { IsSuccess = false, Message = ResourceStrings.GetString(38073) };
                    }
                }
                // Reached only with a non-null nfcPayload built from the decrypted data.
                return nfcContent.UpdateMbById(deviceId, deviceProperty, memoryBankId, nfcPayload);
            }
            catch
            {
                // Any exception, whether from the twin lookup, decryption or JSON parsing, becomes
                // this same failure message.
                return new ResponseObject() { IsSuccess = false, Message = ResourceStrings.GetString(38073) };
            }
        }

        /// <summary>
        /// To update all memory banks
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="deviceProperty"></param>
        /// <returns></returns>
        public ResponseObject UpdateMemoryBanksAll(DeviceList deviceId, NfcDeviceAesPropertyForWrite deviceProperty)
        {
            try
            {
                string errorMsg = string.Empty;
                bool isWriteHeaderNoted;
                // As in UpdateMbById, the twin's bytes overwrite fileBytes on the caller's object
                // before the header is parsed.
                DeviceList EepromDataPayload = digitalTwin.GetBytes(deviceId.deviceNfcId);
                deviceId.fileBytes = EepromDataPayload.fileBytes;
                NfcProperties nfcPayload = null;

                List<NfcProperties> nfcProperties = new List<NfcProperties>();
                NfcDeviceProperty headerDeviceInfo = ProcessHeaderData(deviceId.deviceNfcId, EepromDataPayload.fileBytes);
                isWriteHeaderNoted = ValidHeader(headerDeviceInfo, deviceProperty);

                if (!isWriteHeaderNoted)
                {
                    return new ResponseObject() { IsSuccess = false, Message = ResourceStrings.GetString(38141) };
                }
                // Every entry is checked and decrypted before anything is written. The first bad
                // entry aborts the whole batch, so either all banks reach the administrator or
                // none do. An empty properties list goes straight to the write with an empty list.
                foreach (var properties in deviceProperty.properties)
                {
                    // Each entry must carry a memoryBankId and only ciphertext; a version or plain
                    // payload sent alongside it, or a missing ciphertext, is rejected.
                    if (string.IsNullOrEmpty(properties.memoryBankId))
                    {
                        errorMsg = ResourceStrings.GetString(38089);
                        return new ResponseObject() { IsSuccess = false, Message = errorMsg };
                    }
                    else if (!string.IsNullOrEmpty(properties.memoryBankVersion) ||
                        properties.payload != null || string.IsNullOrEmpty(properties.ciphertext))
                    {
                        errorMsg = ResourceStrings.GetString(37935);
                        return new ResponseObject() { IsSuccess = false, Message = errorMsg };
                    }

                    AesforDecrypte decryptedData = EncryptionandDecryption.AESDecrypt(properties.ciphertext, deviceProperty, properties.memoryBankId);

                    // A null result or this resource string marks a decryption failure; the final
                    // else picks the message according to which one occurred.
                    if (decryptedData != null && decryptedData.decryptedtext != ResourceStrings.GetString(37939))
                    {
                        var payload = ResourceStrings.GetString(37911) + decryptedData.decryptedtext + ResourceStrings.GetString(37909);
                        NfcProperties deserializeObj = JsonConvert.DeserializeObject<NfcProperties>(payload);
                        if (deserializeObj != null)
                        {
                            // Unlike UpdateMbById, payloadWithOffset wins here and replaces the
                            // plain payload when present. One of the two branches always runs, so
                            // a fresh nfcPayload is built for every entry before it is added.
                            if (deserializeObj.payloadWithOffset == null)
                            {
                                nfcPayload = new NfcProperties()
                                {
                                    memoryBankId = decryptedData.memoryBankId,
                                    memoryBankVersion = deserializeObj.memoryBankVersion,
                                    payload = deserializeObj.payload
                                };
                            }
                            if (deserializeObj.payloadWithOffset != null)
                            {
                                nfcPayload = new NfcProperties()
                                {
                                    memoryBankId = decryptedData.memoryBankId,
                                    memoryBankVersion = deserializeObj.memoryBankVersion,
                                    payloadWithOffset = deserializeObj.payloadWithOffset,
                                };
                            }
                            nfcProperties.Add(nfcPayload);
                        }
                        else
                        {
                            return new ResponseObject() { IsSuccess = false, Message = ResourceStrings.GetString(37935) };
                        }
                    }
                    else
                    {
                        errorMsg = decryptedData != null ? ResourceStrings.GetString(37939) : ResourceStrings.GetString(37935);
                        return new ResponseObject() { IsSuccess = false, Message = errorMsg };
                    }
                }
                // The collected list is in the same order as deviceProperty.properties.
                return nfcContent.UpdateMemoryBanksAll(deviceId, deviceProperty, nfcProperties);
            }
            catch
            {
                return new ResponseObject() { IsSuccess = false, Message = ResourceStrings.GetString(37935) };
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// To process header memory bank data from eeprom data
        /// </summary>
        /// <param name="deviceNfcId"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        internal NfcDeviceProperty ProcessHeaderData(string deviceNfcId, byte[] payload)
        {
            NfcDeviceProperty deviceInfo = null;
            try
            {
                // Splits the raw EEPROM bytes into memory-bank entries through the administrator;
                // a null or empty result leaves deviceInfo null.
                List<IProperties> deviceBanksInfo = nfcContent.CreateMBList(deviceNfcId, payload);

                if (deviceBanksInfo != null && deviceBanksInfo.Count > 0)
                {
                    // Only entries whose id equals one resource string are visited, and each must
                    // also equal a second one and carry a payload. When several qualify, the last
                    // one overwrites deviceInfo.
                    foreach (var memoryBankInfo in deviceBanksInfo.Where(x => x.memoryBankId == ResourceStrings.GetString(37967)))
                    {
                        if (memoryBankInfo.memoryBankId == ResourceStrings.GetString(37907) && memoryBankInfo.payload != null)
                        {
                            int nameStart = 0;
                            int payloadStart = 0;
                            // The name and header offsets depend on the bank version. A version
                            // matching neither pair leaves both offsets at 0, so reading starts at
                            // the beginning of the payload.
                            if (memoryBankInfo.memoryBankVersion == ResourceStrings.GetString(37996) || memoryBankInfo.memoryBankVersion == ResourceStrings.GetString(37993))
                            {
                                nameStart = ConfigConstants.GetValue(6);
                                payloadStart = ConfigConstants.GetValue(7);
                            }
                            else if (memoryBankInfo.memoryBankVersion == ResourceStrings.GetString(37986) || memoryBankInfo.memoryBankVersion == ResourceStrings.GetString(38015))
                            {
                                nameStart = ConfigConstants.GetValue(8);
                                payloadStart = ConfigConstants.GetValue(9);
                            }
                            // Takes a fixed-length slice from nameStart, decodes it with the
                            // platform default encoding and removes every occurrence of a resource
                            // string.
                            string deviceName = Encoding.Default.GetString(memoryBankInfo.payload.Skip(nameStart).Take(ConfigConstants.GetValue(10)).ToArray()).Replace(ResourceStrings.GetString(38008), string.Empty);
                            byte[] header = memoryBankInfo.payload.Skip(payloadStart).Take(ConfigConstants.GetValue(11)).ToArray();
                            // The capacity assumes two characters per byte, since each header byte
                            // is appended through the resource format string.
                            StringBuilder device12ncString = new StringBuilder(header.Length * 2);

                            foreach (byte headerByte in header)
                            {
                                device12ncString.AppendFormat(ResourceStrings.GetString(38006), headerByte);
                            }
                            // The software version is the first two payload bytes joined by a
                            // separator; a byte plus a string concatenates decimal text, so bytes
                            // 3 and 12 give 3, separator, 12.
                            deviceInfo = new NfcDeviceProperty()
                            {
                                deviceName = deviceName,
                                deviceSwVersion = memoryBankInfo.payload[0] + ResourceStrings.GetString(38001) + memoryBankInfo.payload[1],
                                device12nc = device12ncString.ToString(),
                            };
                        }
                    }
                }
                return deviceInfo;
            }
            catch
            {
                // On any exception, returns whatever was assigned so far, which is null unless a
                // qualifying entry had already been parsed.
                return deviceInfo;
            }

        }

        /// <summary>
        /// To check if the header data of the device matches the header data to be written
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="headerDeviceInfo"></param>
        /// <returns></returns>
        private bool ValidHeader(NfcDeviceProperty deviceInfo, NfcDeviceAesPropertyForWrite headerDeviceInfo)
        {
            try
            {
                // All three fields must match under ordinal string equality. A null on either side
                // throws, and the catch turns that into false.
                if (deviceInfo.device12nc == headerDeviceInfo.device12nc && deviceInfo.deviceName == headerDeviceInfo.deviceName &&
                    deviceInfo.deviceSwVersion == headerDeviceInfo.deviceSwVersion)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
