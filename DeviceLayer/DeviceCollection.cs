/*
 * Coordinates access to NFC devices. Each public method first polls every given peripheral through
 * NFCContentReader to learn which device UID each reader currently reports. It then works on the
 * matching device through the Device object, and finally calls DisConnectReader on the peripherals
 * on success and on failure alike. Devices that were built with metadata are kept in a static list
 * shared by all instances and capped at 50 entries, and evicting an entry also drops its data from
 * the NFC content and digital twin stores. The read methods swallow exceptions and return whatever
 * result was set so far, while the two update methods rethrow after disconnecting.
 */
using Common;
using Newtonsoft.Json;
using NfcEepromFlashTool;
using ReaderCommunication.ReaderInterop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceLayer
{
    public class DeviceCollection
    {
        /// <summary>
        /// Turns reader results into IDevice objects and answers the per-device memory bank queries
        /// and updates delegated to it below.
        /// </summary>
        private readonly Device device = new Device();
        /// <summary>
        /// Used to disconnect the readers after every public call and to clear or evict cached NFC
        /// content for devices.
        /// </summary>
        private readonly NFCContentAdministration nFCContent = new NFCContentAdministration();
        /// <summary>
        /// Its per-device details are cleared on refresh and removed together with an evicted cache
        /// entry.
        /// </summary>
        private readonly DigitalTwin digitalTwin = new DigitalTwin();
        /// <summary>
        /// Static cache of known devices, shared by every DeviceCollection instance and kept across
        /// calls. Insertion order matters because eviction removes the first entry, and only
        /// entries with a non-empty deviceName are ever added.
        /// </summary>
        private static List<IDevice> deviceAvailableList = new List<IDevice>();
        /// <summary>
        /// Placed into deviceName, deviceNfcId or Message of the result when the requested id is
        /// not among the ids read from the readers.
        /// </summary>
        private const string Message = "Device NFC id invalid";
        private const string Peripheralnotfound = "Peripheral not found";
        /// <summary>
        /// Cache capacity: once the list holds exactly this many entries, adding another first
        /// evicts the oldest.
        /// </summary>
        private const int MaxDevice = 50;
        /// <summary>
        /// Returns the devices currently seen by the given readers, narrowed to the peripherals
        /// known for the protocol. When reading, Create or cache registration yields nothing, it
        /// falls back to ConnectedPeripherals, which gives an empty list or a single placeholder
        /// device. If any step throws, it returns whatever list was built before that point,
        /// possibly null.
        /// </summary>
        public IEnumerable<IDevice> GetDeviceInventories(IEnumerable<IPeripheralProperty> peripheralProperties, string protocol, string refresh)
        {
            // Stays null until a branch assigns it, so the catch below can return null.
            List<IDevice> deviceInventoryProperties = null;
            try
            {
                // Only the exact, case-sensitive string "True" forces a refresh, so "true" does
                // not. A refresh empties the shared cache and the matching NFC content and digital
                // twin details, so every device is rebuilt below.
                if (!string.IsNullOrEmpty(refresh) && refresh == "True")
                {
                    deviceAvailableList.Clear();
                    nFCContent.ClearNFCContentDeviceDetails();
                    digitalTwin.ClearDigitalTwinDeviceDetails();
                }

                // Null here means at least one reader returned -1 or an exception occurred, which
                // sends control to the fallback.
                List<DeviceList> deviceInventoryList = GetConnectedPeripherals(peripheralProperties);
                if (deviceInventoryList != null && deviceInventoryList.Count() > 0)
                {
                    deviceInventoryProperties = device.Create(deviceInventoryList);
                    if (deviceInventoryProperties != null && deviceInventoryProperties.Count() > 0)
                    {
                        // Registers the newly built devices in the shared cache. The return value
                        // is the whole cache, not just these devices, and is used only to check
                        // that the cache is non-empty.
                        List<IDevice> deviceAvailableListFromController = GetConnectedPeripherals(deviceInventoryProperties);
                        if (deviceAvailableListFromController != null && deviceAvailableListFromController.Count() > 0)
                        {

                            var dataProtocol = new PeripheralProperties(protocol);
                            var peripheralProperty = dataProtocol.GetPeripheralTypes(true);
                            if (peripheralProperty != null)
                            {
                                // Keeps only readings from peripherals that the protocol lists,
                                // then only the devices whose NFC id came from those readings. For
                                // example, readings from readers "ST" and "A" with only "ST" among
                                // the protocol types leave the ST reading and its device.
                                deviceInventoryList = deviceInventoryList.Where(x => peripheralProperty.Any(y => y.peripheralId == x.peripheralId)).ToList();
                                if (deviceInventoryList != null && deviceInventoryList.Count() > 0)
                                {
                                    deviceInventoryProperties = deviceInventoryProperties.Where(x => deviceInventoryList.Any(y => y.deviceNfcId == x.deviceNfcId)).ToList();
                                }
                                else
                                {
                                    // No reading came from a protocol peripheral, so the first
                                    // device's id is overwritten with the invalid-id message
                                    // rather than returning an empty list. The other devices stay
                                    // in the list unchanged.
                                    deviceInventoryProperties[0].deviceNfcId = Message;
                                }
                            }
                            else
                            {
                                // With no peripheral types for the protocol, the same invalid-id
                                // marker goes on the first device.
                                deviceInventoryProperties[0].deviceNfcId = Message;
                            }
                        }
                        else
                        {
                            deviceInventoryProperties = ConnectedPeripherals(protocol);
                        }
                    }
                    else
                    {
                        deviceInventoryProperties = ConnectedPeripherals(protocol);
                    }
                }
                else
                {
                    deviceInventoryProperties = ConnectedPeripherals(protocol);
                }
                // DisConnectReader runs on every path, including the catch below.
                nFCContent.DisConnectReader(peripheralProperties);
                return deviceInventoryProperties;
            }
            catch
            {
                nFCContent.DisConnectReader(peripheralProperties);
                return deviceInventoryProperties;
            }
        }

        /// <summary>
        /// Reads the corrupt memory bank list of one device, which must be reported by one of the
        /// readers during this call. If the device is not yet cached it is built and cached first,
        /// then the query goes to Device. Returns null when reading fails, and an object whose
        /// deviceName is the invalid-id message when the readers answer but none reports the id.
        /// </summary>
        public ICorruptDeviceMemoryBanks GetCorruptMemoryBanksList(IEnumerable<IPeripheralProperty> peripheralProperties, string deviceNfcId)
        {
            ICorruptDeviceMemoryBanks corruptDeviceMemoryBanks = null;
            List<DeviceList> deviceList = null;
            try
            {
                List<DeviceList> deviceNFCsList = GetConnectedPeripherals(peripheralProperties);
                if (deviceNFCsList != null && deviceNFCsList.Count() > 0)
                {
                    // Matching is exact and case-sensitive on the UID returned by the reader.
                    deviceList = deviceNFCsList.Where(x => x.deviceNfcId == deviceNfcId).ToList();
                    if (deviceList != null && deviceList.Count() > 0)
                    {
                        // Only a device missing from the shared cache is built again, so a known
                        // device is not passed through Create on each call.
                        if (!GetDevicedDetail(deviceNfcId))
                        {
                            List<IDevice> deviceNFCDetails = device.Create(deviceList);
                            if (deviceNFCDetails != null)
                            {
                                // The return value is ignored; the call is made for its side
                                // effect of adding the device to the cache, which happens only
                                // when Create filled in a deviceName.
                                GetConnectedPeripherals(deviceNFCDetails);
                            }
                        }
                        corruptDeviceMemoryBanks = device.GetCorruptMemoryBanksList(deviceNfcId);
                    }
                    else
                    {
                        corruptDeviceMemoryBanks = new NfcCorruptDeviceMemoryBanks() { deviceName = Message };
                    }
                }
                nFCContent.DisConnectReader(peripheralProperties);
                return corruptDeviceMemoryBanks;
            }
            catch
            {
                nFCContent.DisConnectReader(peripheralProperties);
                return corruptDeviceMemoryBanks;
            }
        }

        /// <summary>
        /// Same flow as GetCorruptMemoryBanksList, but returns the supported memory banks. The
        /// result is null when reading fails, and its deviceName is the invalid-id message when the
        /// id is not read.
        /// </summary>
        public IDeviceMemoryBanks GetSupportedMemoryBanksList(IEnumerable<IPeripheralProperty> peripheralProperties, string deviceId)
        {
            IDeviceMemoryBanks deviceMemoryBanks = null;
            List<DeviceList> deviceList = null;
            try
            {
                List<DeviceList> deviceNFCsList = GetConnectedPeripherals(peripheralProperties);
                if (deviceNFCsList != null && deviceNFCsList.Count() > 0)
                {
                    deviceList = deviceNFCsList.Where(x => x.deviceNfcId == deviceId).ToList();
                    if (deviceList != null && deviceList.Count() > 0)
                    {
                        if (!GetDevicedDetail(deviceId))
                        {
                            List<IDevice> deviceNFCDetails = device.Create(deviceList);
                            if (deviceNFCDetails != null)
                            {
                                GetConnectedPeripherals(deviceNFCDetails);
                            }
                        }
                        deviceMemoryBanks = device.GetSupportedMemoryBanksList(deviceId);
                    }
                    else
                    {
                        deviceMemoryBanks = new NfcDeviceMemoryBanks() { deviceName = Message };
                    }
                }
                nFCContent.DisConnectReader(peripheralProperties);
                return deviceMemoryBanks;
            }
            catch
            {
                nFCContent.DisConnectReader(peripheralProperties);
                return deviceMemoryBanks;
            }
        }

        /// <summary>
        /// Same flow, for the single memory bank selected by memoryBankId.
        /// </summary>
        public IDeviceAesProperty GetDataMBbyID(IEnumerable<IPeripheralProperty> peripheralProperties, string deviceId, string memoryBankId)
        {
            IDeviceAesProperty deviceData = null;
            List<DeviceList> deviceList = null;
            try
            {
                List<DeviceList> deviceNFCsList = GetConnectedPeripherals(peripheralProperties);
                if (deviceNFCsList != null && deviceNFCsList.Count() > 0)
                {
                    deviceList = deviceNFCsList.Where(x => x.deviceNfcId == deviceId).ToList();
                    if (deviceList != null && deviceList.Count() > 0)
                    {
                        if (!GetDevicedDetail(deviceId))
                        {
                            List<IDevice> deviceNFCDetails = device.Create(deviceList);
                            if (deviceNFCDetails != null)
                            {
                                GetConnectedPeripherals(deviceNFCDetails);
                            }
                        }
                        deviceData = device.GetDataMBbyID(deviceId, memoryBankId);
                    }
                    else
                    {
                        deviceData = new NfcDeviceAesProperty { deviceName = Message };
                    }
                }
                nFCContent.DisConnectReader(peripheralProperties);
                return deviceData;
            }
            catch
            {
                nFCContent.DisConnectReader(peripheralProperties);
                return deviceData;
            }
        }

        /// <summary>
        /// Same flow, for a list of memory bank ids answered in one call.
        /// </summary>
        public IDeviceAesProperty GetDataMemoryBanks(IEnumerable<IPeripheralProperty> peripheralProperties, string deviceId, List<string> memoryBankIds)
        {
            IDeviceAesProperty deviceData = null;
            List<DeviceList> deviceList = null;
            try
            {
                List<DeviceList> deviceNFCsList = GetConnectedPeripherals(peripheralProperties);
                if (deviceNFCsList != null && deviceNFCsList.Count() > 0)
                {
                    deviceList = deviceNFCsList.Where(x => x.deviceNfcId == deviceId).ToList();
                    if (deviceList != null && deviceList.Count() > 0)
                    {
                        if (!GetDevicedDetail(deviceId))
                        {
                            List<IDevice> deviceNFCDetails = device.Create(deviceList);
                            if (deviceNFCDetails != null)
                            {
                                GetConnectedPeripherals(deviceNFCDetails);
                            }
                        }
                        deviceData = device.GetDataMemoryBanks(deviceId, memoryBankIds);
                    }
                    else
                    {
                        deviceData = new NfcDeviceAesProperty { deviceName = Message };
                    }
                }
                nFCContent.DisConnectReader(peripheralProperties);
                return deviceData;
            }
            catch
            {
                nFCContent.DisConnectReader(peripheralProperties);
                return deviceData;
            }
        }

        /// <summary>
        /// Writes deviceProperty to one memory bank of the device. Unlike the read methods, an
        /// exception is rethrown after the readers are disconnected. When reading yields null or
        /// nothing, the caller gets the default-constructed ResponseObject.
        /// </summary>
        public ResponseObject UpdateMbById(IEnumerable<IPeripheralProperty> peripheralProperties, string deviceId, string memoryBankId, NfcDeviceAesPropertyForWrite deviceProperty)
        {
            try
            {
                ResponseObject responseObject = new ResponseObject();
                var deviceNFCsList = GetConnectedPeripherals(peripheralProperties);
                if (deviceNFCsList != null && deviceNFCsList.Count() > 0)
                {
                    List<DeviceList> deviceNFCList = deviceNFCsList.Where(x => x.deviceNfcId == deviceId).ToList();
                    if (deviceNFCList != null && deviceNFCList.Count() > 0)
                    {
                        var isdeviceExist = GetDevicedDetail(deviceId);
                        if (!isdeviceExist)
                        {
                            List<IDevice> deviceNFCDetails = device.Create(deviceNFCList);
                            if (deviceNFCDetails != null)
                            {
                                GetConnectedPeripherals(deviceNFCDetails);
                            }
                        }
                        // Picks the reading for the id from the full list. If several readers
                        // report the same UID, the first one wins and decides which peripheral is
                        // passed to UpdateMbById.
                        DeviceList deviceNFC = deviceNFCsList.Where(x => x.deviceNfcId == deviceId).FirstOrDefault();
                        responseObject = device.UpdateMbById(deviceNFC, deviceProperty, memoryBankId);
                    }
                    else
                    {
                        responseObject = new ResponseObject() { IsSuccess = false, Message = Message };
                    }
                }
                nFCContent.DisConnectReader(peripheralProperties);
                return responseObject;
            }
            catch
            {
                nFCContent.DisConnectReader(peripheralProperties);
                // Rethrowing with throw; keeps the original stack trace while still disconnecting
                // the readers first.
                throw;
            }
        }

        /// <summary>
        /// Writes deviceProperty through Device.UpdateMemoryBanksAll, with the same cache step,
        /// default result and rethrow as UpdateMbById.
        /// </summary>
        public ResponseObject UpdateMemoryBanksAll(IEnumerable<IPeripheralProperty> peripheralProperties, string deviceId, NfcDeviceAesPropertyForWrite deviceProperty)
        {
            try
            {
                ResponseObject responseObject = new ResponseObject();
                var deviceNFCsList = GetConnectedPeripherals(peripheralProperties);
                if (deviceNFCsList != null && deviceNFCsList.Count() > 0)
                {
                    List<DeviceList> deviceNFCList = deviceNFCsList.Where(x => x.deviceNfcId == deviceId).ToList();
                    if (deviceNFCList != null && deviceNFCList.Count() > 0)
                    {
                        var isdeviceExist = GetDevicedDetail(deviceId);
                        if (!isdeviceExist)
                        {
                            List<IDevice> deviceNFCDetails = device.Create(deviceNFCList);
                            if (deviceNFCDetails != null)
                            {
                                GetConnectedPeripherals(deviceNFCDetails);
                            }
                        }
                        DeviceList deviceNFC = deviceNFCsList.Where(x => x.deviceNfcId == deviceId).FirstOrDefault();
                        responseObject = device.UpdateMemoryBanksAll(deviceNFC, deviceProperty);
                    }
                    else
                    {
                        responseObject = new ResponseObject() { IsSuccess = false, Message = Message };
                    }
                }
                nFCContent.DisConnectReader(peripheralProperties);
                return responseObject;
            }
            catch
            {
                nFCContent.DisConnectReader(peripheralProperties);
                throw;
            }
        }



        /// <summary>
        /// True when the shared cache already holds a device with exactly this NFC id.
        /// </summary>
        private bool GetDevicedDetail(string deviceNFCId)
        {
            bool status = false;
            try
            {
                if (deviceAvailableList != null && deviceAvailableList.FirstOrDefault(x => x.deviceNfcId == deviceNFCId) != null)
                {
                    status = true;
                }
                return status;
            }
            catch
            {
                return status;
            }
        }

        /// <summary>
        /// Polls each peripheral in turn and pairs the UID it reports with that peripheral's id and
        /// type. Returns null as soon as one read returns -1 or anything throws, so a single
        /// failing reader discards the readings of all the others. An empty input gives an empty
        /// list.
        /// </summary>
        private List<DeviceList> GetConnectedPeripherals(IEnumerable<IPeripheralProperty> peripheralProperties)
        {
            int readResult = -1;
            string[] readerArguments;
            List<DeviceList> connectedDeviceNFCsList = new List<DeviceList>();
            DeviceList connectedDeviceNFC;
            try
            {
                foreach (IPeripheralProperty peripheralProperty in peripheralProperties.ToList())
                {
                    // The id "ST" selects the NFCReaderST class; any other id, including null or
                    // empty, uses NFCReaderFEIG.
                    if (peripheralProperty.peripheralId == "ST")
                    {
                        INFCReader nfcReader = new NFCReaderST();
                        readerArguments = new[] { "/r", nfcReader.Name(), "/id", peripheralProperty.peripheralId };
                    }
                    else
                    {
                        INFCReader nfcReader = new NFCReaderFEIG();
                        readerArguments = new[] { "/r", nfcReader.Name(), "/id", peripheralProperty.peripheralId };
                    }
                    // The UID is taken from a static property of NFCContentReader after this call,
                    // so it must be read right after Main and before the next peripheral is
                    // polled.
                    readResult = NFCContentReader.Main(readerArguments);
                    if (readResult != -1)
                    {
                        connectedDeviceNFC = new DeviceList()
                        {
                            deviceNfcId = NFCContentReader.DevicenfcReaderUid,
                            peripheralId = peripheralProperty.peripheralId,
                            peripheralType = peripheralProperty.peripheralType
                        };
                        connectedDeviceNFCsList.Add(connectedDeviceNFC);
                    }
                    else
                    {
                        return null;
                    }
                }
                return connectedDeviceNFCsList;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Adds each device that has a non-empty deviceName and is not yet cached to the shared
        /// cache, as a new NfcDevice carrying its id, metadata and OWP status. Returns the whole
        /// cache, or null if anything throws.
        /// </summary>
        private List<IDevice> GetConnectedPeripherals(List<IDevice> deviceProperties)
        {
            try
            {
                foreach (IDevice item in deviceProperties)
                {
                    if (!string.IsNullOrEmpty(item.deviceMetadata?.deviceName))
                    {
                        NfcDevice deviceFromDevice = new NfcDevice();
                        var deviceDetails = deviceAvailableList.FirstOrDefault(x => x.deviceNfcId == item.deviceNfcId);
                        if (deviceDetails != null)
                        {
                            continue;
                        }
                        else
                        {
                            // Eviction keeps the cache at 50. With 50 entries cached, a new device
                            // first removes entry 0 together with its NFC content and digital twin
                            // details, then is added, leaving 50 again.
                            if (deviceAvailableList.Count == MaxDevice)
                            {
                                var firstdevicefromlist = deviceAvailableList.FirstOrDefault();

                                deviceAvailableList.Remove(firstdevicefromlist);
                                nFCContent.RemoveNFCContentDeviceDetails(firstdevicefromlist.deviceNfcId);
                                digitalTwin.RemoveDigitalTwinDeviceDetails(firstdevicefromlist.deviceNfcId);
                            }
                        // A new NfcDevice is stored rather than the caller's object, with only
                        // these three fields set.
                        deviceFromDevice.deviceNfcId = item.deviceNfcId;
                        deviceFromDevice.deviceMetadata = item.deviceMetadata;
                        deviceFromDevice.deviceOwpStatus = item.deviceOwpStatus;
                        deviceAvailableList.Add(deviceFromDevice);
                        }
                     }
                }
                return deviceAvailableList;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fallback result for GetDeviceInventories. When the protocol has no peripheral types, it
        /// returns one placeholder device whose id is "Peripheral NFC Id"; otherwise, and on any
        /// error, it returns an empty list.
        /// </summary>
        private List<IDevice> ConnectedPeripherals(string protocol)
        {
            NfcDevice deviceFromProtocol = null;
            List<IDevice> deviceProperties = new List<IDevice>();
            try
            {
                var devices = new PeripheralProperties(protocol);
                var peripheralProperty = devices.GetPeripheralTypes(true);
                if (peripheralProperty == null)
                {
                    deviceFromProtocol = new NfcDevice();
                    deviceFromProtocol.deviceNfcId = "Peripheral NFC Id";
                    deviceProperties.Add(deviceFromProtocol);
                    return deviceProperties;
                }
                else
                {
                    return deviceProperties;
                }
            }
            catch
            {
                return deviceProperties;
            }
        }
    }
}
