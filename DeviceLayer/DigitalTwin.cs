/*
 * Keeps a cache of device memory images keyed by NFC id, held in one static list shared by every
 * DigitalTwin instance. Create returns a cached image when the id is already known; otherwise it
 * unlocks the tag through AccessController and caches the uid and bytes exposed by
 * NFCContentReader. ExecuteBatch writes each batch item to the tag and then patches the cached
 * image at the same address, so GetBytes returns the image the tag was written with.
 * RemoveDigitalTwinDeviceDetails and ClearDigitalTwinDeviceDetails drop entries from the shared
 * cache.
 */
using NfcEepromFlashTool;
using ReaderCommunication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceLayer
{
    public class DigitalTwin
    {
        /// <summary>
        /// These reader helpers belong to each DigitalTwin object, while the device cache declared
        /// at the end of the class is static.
        /// </summary>
        private AccessController reader = new AccessController();
        private NFCContentReader nfcContent = new NFCContentReader();
        #region Create device
        /// <summary>
        /// This method is used for creating digital twin device
        /// </summary>
        /// <param name="device">device passed by caller</param>
        /// <returns>DeviceList-gettin nfc</returns>
        public DeviceList Create(DeviceList device)
        {
            DeviceList list = new DeviceList();
            try
            {
                // A cached twin with the same NFC id is returned without touching the reader; the
                // caller's peripheral fields are not copied into the result.
                if (digitalTwinList != null && digitalTwinList.Where(d => d.DeviceNfcId == device.deviceNfcId).Count() > 0)
                {
                    IDigitalTwin digital = digitalTwinList.Where(d => d.DeviceNfcId == device.deviceNfcId).FirstOrDefault();
                    if (digital != null)
                    {
                        list.deviceNfcId = digital.DeviceNfcId;
                        // The result holds the cached array itself, not a copy, so writes into
                        // fileBytes also change the cache.
                        list.fileBytes = digital.Devicebytes;
                    }
                    return list;
                }

                // UnlockNFCContent reports failure as -1; on any other value the uid and bytes
                // come from static members of NFCContentReader rather than from this return value.
                var readResult = reader.UnlockNFCContent(device.peripheralId, device.peripheralType);

                if (readResult != -1)
                {
                    list.deviceNfcId = NFCContentReader.DevicenfcReaderUid;
                    list.fileBytes = NFCContentReader.Devicebytes;
                    DigitalTwinDevices digitalTwinDevices = new DigitalTwinDevices { DeviceNfcId = NFCContentReader.DevicenfcReaderUid, Devicebytes = NFCContentReader.Devicebytes };
                    digitalTwinList.Add(digitalTwinDevices);
                }
                else
                {
                    // Null means the unlock failed, whereas an exception lands in the catch and
                    // returns the DeviceList as filled so far.
                    return null;
                }
                return list;
            }
            catch
            {
                return list;
            }

        }
        #endregion

        #region GetFullArray
        /// <summary>
        /// This method is used for returns devicebytes.
        /// </summary>
        /// <param name="deviceId">deviceId</param>
        /// <returns>return device bytes</returns>
        public DeviceList GetBytes(string deviceId)
        {
            // An unknown id yields a DeviceList with null fields rather than null itself.
            IDigitalTwin twinDevice = null;
            DeviceList device = new DeviceList();
            try
            {
                if (digitalTwinList != null)
                {
                    if (digitalTwinList.Where(x => x.DeviceNfcId == deviceId).Count() > 0)
                    {
                        twinDevice = digitalTwinList.Where(x => x.DeviceNfcId == deviceId).FirstOrDefault();
                        if (twinDevice != null)
                        {
                            device.deviceNfcId = twinDevice.DeviceNfcId;
                            // As in Create, the cached array is handed out directly, so edits
                            // through this DeviceList reach the cache.
                            device.fileBytes = twinDevice.Devicebytes;
                        }
                    }
                }
                return device;
            }
            catch
            {
                return device;
            }
        }
        #endregion

        #region ExecuteBatch

        /// <summary>
        /// this method excute batch for write
        /// </summary>
        /// <param name="batch">payload with address</param>
        /// <returns>bool</returns>
        public bool ExecuteBatch(List<IBatch> batch, DeviceList deviceId, INFCReader nFCReader)
        {
            // Starts false, so an empty batch reports failure.
            var result = false;
            try
            {
                // Items are applied in order; the first failing write or cache update stops the
                // loop, leaving earlier items already written to both the tag and the cache.
                foreach (var item in batch)
                {
                    result = nfcContent.WriteBytes(nFCReader, item.batchItemAddress, item.batchItemPayload);

                    if (result == true)
                    {
                        // The cache is patched only after the tag write succeeded, keeping the
                        // image in step with the tag.
                        result = UpdateActualBytesArray(deviceId, item.batchItemAddress, item.batchItemPayload);
                    }
                    if (result == false)
                    {
                        return result;
                    }
                }
                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// Patches a device image in place: the address counts 4-byte blocks and the payload is
        /// read as hex pairs. Example: address 3 with payload "0A1B" writes 0x0A to byte 12 and
        /// 0x1B to byte 13, then returns true.
        /// </summary>
        public bool UpdateActualBytesArray(DeviceList deviceList, int batchItemAddress, string batchItemPayload)
        {
            var result = false;
            try
            {
                // A null deviceList returns false without changing anything.
                if (deviceList != null)
                {
                    int i = batchItemAddress * 4;

                    int arraylength;
                    byte[] payloadBytes;
                    int k;

                    arraylength = batchItemPayload.Length;
                    // An odd-length payload makes the final Substring throw, and a non-hex pair
                    // makes Convert.ToByte throw; the catch turns both into false before any byte
                    // is copied.
                    payloadBytes = new byte[arraylength / 2];

                    for (k = 0; k < arraylength; k += 2)
                    {
                        payloadBytes[k / 2] = Convert.ToByte(batchItemPayload.Substring(k, 2), 16);

                    }

                    // Writing past the end of fileBytes, or into a null array, throws and returns
                    // false; bytes copied before the overrun stay changed. An empty payload copies
                    // nothing and returns true.
                    foreach (byte b in payloadBytes)
                    {
                        deviceList.fileBytes[i] = b;
                        i++;
                    }
                    result = true;

                }

                return result;
            }
            catch
            {
                return result;
            }


        }
        #endregion

        #region RemoveDigitalTwinDeviceDetails
        /// <summary>
        /// This method is used for remove particular digital device
        /// </summary>
        /// <param name="deviceNfcId">device id </param>
        public void RemoveDigitalTwinDeviceDetails(string deviceNfcId)
        {
            IDigitalTwin twinDevice = null;
            // Only the first entry with this id is removed; an unknown id is ignored.
            twinDevice = digitalTwinList.Where(x => x.DeviceNfcId == deviceNfcId).FirstOrDefault();

            if (twinDevice != null)
            {
                digitalTwinList.Remove(twinDevice);
            }
        }
        #endregion

        #region Clear digital twin device details
        public void ClearDigitalTwinDeviceDetails()
        {
            // Empties the cache shared by every DigitalTwin instance.
            digitalTwinList.Clear();
        }
        #endregion

        #region declaration
        /// <summary>
        /// Static, so the cache outlives individual DigitalTwin objects and is shared by all of
        /// them.
        /// </summary>
        static List<IDigitalTwin> digitalTwinList = new List<IDigitalTwin>();

        #endregion
    }
}
