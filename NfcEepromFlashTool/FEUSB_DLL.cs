using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace NfcEepromFlashTool
{

    /// <summary>
    /// Class wrapping the Feig Reader functions 
    /// </summary>
    public class FEUSB_DLL : IDisposable
    {
        // Invalid UID constant, low string so tags are listed first, reads as 'Error'
        public const string UID_INVALID_TEXT = "Invalid";

        // Imports
        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_GetDLLVersion(ref byte bData);

        /// <summary>
        /// As with the other imports, each ref byte argument passes the first element of a managed
        /// array. The DLL writes NUL-terminated text or reply data into it, so the array has to be
        /// large enough.
        /// </summary>
        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_GetDrvVersion(ref byte bData);

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_ClearScanList();

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_ScanAndOpen(Int32 iScanOpt, ref byte bData);

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_OpenDevice(Int32 iDevHandler);

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_GetScanListSize();

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_GetDeviceHnd(Int32 lSerialNumber);

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_GetScanListPara(Int32 iNdx, string sId, ref byte bData);

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_GetDevicePara(Int32 iDevHandler, string bPara, ref byte bData);

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_SetDevicePara(Int32 iDevHandler, string bPara, string sSet);

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_GetLastError(Int32 iDevHandler, ref Int32 iErr, ref byte bData);

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_GetErrorText(Int32 iErr, ref byte bData);

        [DllImport("feusb.dll")]
        private static extern Int32 FEUSB_CloseDevice(Int32 iDevHandler);

        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_NewReader(Int32 iPortHnd);

        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_DeleteReader(Int32 iReaderHnd);

        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_0x69_RFReset(Int32 iReaderHnd, Byte cBusAdr);

        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_0x63_CPUReset(Int32 iReaderHnd, Byte cBusAdr);

        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_0x64_SystemReset(Int32 iReaderHnd, Byte cBusAdr, Byte bMode);

        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_0xBF_ISOTranspCmd(Int32 iReaderHnd, Byte cBusAdr, Int32 iMode, Int32 iRspLength, ref Byte cReqData,
                                                            Int32 iReqLen, ref Byte cRspData, ref Int32 iRspLen, Int32 iDataFormat);

        [DllImport("feisc.dll")] 
        private static extern Int32 FEISC_0xB0_ISOCmd(Int32 iReaderHnd, Byte cBusAdr, ref Byte cReqData, Int32 iReqLen,
                                                      out Byte cRspData, out Int32 iRspLen, Int32 iDataFormat);

        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_0xB1_ISOCustAndPropCmd(Int32 iReaderHnd, Byte cBusAdr, Byte cMfr, ref Byte cReqData, Int32 iReqLen,
                                                                 out Byte cRspData, out Int32 iRspLen, Int32 iDataFormat);

        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_GetLastError(Int32 iReaderHnd, ref Int32 iErrCode, ref byte bData);


        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_GetErrorText(Int32 iErr, ref byte bData);

        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_0x80_ReadConfBlock(Int32 iReaderHnd, byte cBusAdr, byte cConfAdr, ref byte cConfBlock, Int32 iDataFormat);

        [DllImport("feisc.dll")]
        private static extern Int32 FEISC_GetStatusText(byte ucStatus, ref byte cStatusText);

        public static string sDllVersion = "";
        public static string sDrvVersion = "";

        /// <summary>
        /// These handles belong to the single selected reader and every command uses them, so only
        /// one reader is driven at a time.
        /// </summary>
        public static Int32 iDeviceHandle = 0;
        public static Int32 iReaderHandle = 0;
        public static Int32 nDeviceID = 0;
        public static Int32 iSelectedReader = 0;

        public static List<string> sFeigReaderNames = new List<string>();
        private static string sLocalUID = "";
        private static string sAnswer = "";

        private static bool useTransparent = true;

        /// <summary>
        /// bData and bRspData are shared by all commands and zeroed before each use, so commands
        /// must be serialized.
        /// </summary>
        public static byte[] bData = new byte[512];

        private static UInt16 usMemSize = 0;

        private const byte IC_REF_NONE = 0x00;
        private static string sMfgCode = "02";
        private static byte bIcRef = IC_REF_NONE;

        private static byte[] bTagResponse = new byte[512];

        public static byte[] bRspData = new byte[512];
        private static Int32 iMemSize = 0;
        private static readonly byte[] bIC_REF_ST25DV = { 0x24, 0x26, 0x38, 0x39, 0x50, 0x51 };

        // Clear shared buffer
        private static void ClearBuffer()
        {
            // Zeroes bData and clears sAnswer, so text read up to the first NUL cannot include an
            // earlier reply.
            for (Int32 i = 0; i < bData.GetLength(0); i++)
            {
                bData[i] = 0x00;
            }
            sAnswer = "";
        }

        // Clear shared response buffer
        private static void ClearBufferbRspData()
        {
            for (Int32 i = 0; i < bRspData.GetLength(0); i++)
            {
                bRspData[i] = 0x00;
            }
            sAnswer = "";
        }

        /// <summary>
        /// Disconnect the currently connected reader.
        /// </summary>
        /// <returns>0 on ok, or error code on fail</returns>
        public static Int32 DisconnectReader()
        {
            // Closes the USB device first and ignores that result; only the reader-delete result
            // is returned.
            FEUSB_CloseDevice(iDeviceHandle);
            return FEISC_DeleteReader(iReaderHandle);
        }

        /// <summary>
        /// Initialise by getting a list of connected Feig devices names. 
        ///  This must be called before selecting a reader and polling for tags.
        /// </summary>
        /// <returns>0 if ok</returns>
        public static Int32 FEUSB_Init()
        {
            // Returns 0 only if the scan opens, finds at least one device and reads every device
            // name; otherwise -1. The name list is rebuilt from scratch on each call, including
            // calls from the UID recovery path.
            Int32 iReturn = -1;
            Int32 iRetCode = -1;

            sLocalUID = string.Empty;
            sFeigReaderNames.Clear();
            Int32 iScanMode = 0x0F;
            Int32 iListSize = 0;
            ClearBuffer();

            // Get DLL version
            iRetCode = FEUSB_GetDLLVersion(ref bData[0]);

            string sDllVersionRead = (Encoding.UTF8.GetString(bData)).Split('\0')[0];
            // Get driver version
            ClearBuffer();
            iRetCode = FEUSB_GetDrvVersion(ref bData[0]);
            string sDrvVersionRead = (Encoding.UTF8.GetString(bData)).Split('\0')[0];

            // Clear and scan the device list
            iRetCode = FEUSB_ClearScanList();
            ClearBuffer();

            iRetCode = FEUSB_ScanAndOpen(iScanMode, ref bData[0]);
            string sDevicePara = (Encoding.UTF8.GetString(bData)).Split('\0')[0];
            if (iRetCode == 0)  // DLL returns 0 if ok
            {
                iListSize = FEUSB_GetScanListSize();
                string sDeviceName = "";
                if (iListSize > 0)
                {
                    int okFlags = 0;
                    for (Int32 i = 0; i < iListSize; i++)
                    {
                        ClearBuffer();
                        iRetCode = FEUSB_GetScanListPara(i, "DeviceName", ref bData[0]);
                        sDeviceName = (Encoding.UTF8.GetString(bData)).Split('\0')[0];
                        if (iRetCode == 0) // DLL return 0 if ok
                        {
                            // Each name gets a fixed prefix. List positions match scan-list
                            // indexes only while every name read succeeds.
                            sFeigReaderNames.Add("FEIG " + sDeviceName);
                            okFlags++;
                        }
                    }
                    if (okFlags == iListSize) iReturn = 0; // Success

                }// Else fail on no devices found

            } // Else fail on scan open fail
            return iReturn;
        }

        /// <summary>
        /// Connect to Feig reader given a reader name string.
        /// </summary>
        /// <param name="id">Reader name as a string.</param>
        /// <returns>True if success.</returns>
        public static bool NFC_SelectReader(string id)
        {

            Int32 i;

            Int32 iListSize = FEUSB_GetScanListSize();
            ClearBuffer();

            // Compares the Device-ID text exactly and selects the first match; returns false if
            // none matches.
            for (i = 0; i < iListSize; i++)
            {
                ClearBuffer();
                FEUSB_GetScanListPara(i, "Device-ID", ref bData[0]);

                if ((Encoding.UTF8.GetString(bData)).Split('\0')[0] == id)
                {
                    return NFC_SelectReader(i);                                     // Connect Reader
                }
            }

            return false;
        }

        /// <summary>
        /// Connect to Feig reader based on index given from list generated from FEUSB_Init
        /// </summary>
        /// <param name="iReaderIndex">Index number from list generated by FEUSB_Init</param>
        /// <returns>True if success else false</returns>
        public static bool NFC_SelectReader(Int32 iReaderIndex)
        {
            // iSelectedReader is stored before any check, so it changes even when selection fails,
            // and GetReaderName uses it afterwards.
            Int32 iRetCode = -1; // Error initially

            // Set values to newly selected reader
            iSelectedReader = iReaderIndex;

            // The scan list gives the device handle as decimal text. If reading it fails, the
            // handles are left unchanged and the method returns false.
            ClearBuffer();
            // Check we have selected a valid device
            if (FEUSB_GetScanListPara(iReaderIndex, "DeviceHnd", ref bData[0]) == 0)
            {
                // Convert index selection to a handle
                iDeviceHandle = Int32.Parse((Encoding.UTF8.GetString(bData)).Split('\0')[0], System.Globalization.NumberStyles.Integer);
                iReaderHandle = FEISC_NewReader(iDeviceHandle);

                // Read the reader configuration blocks
                List<byte[]> response = new List<byte[]>();
                // Reads config blocks 0x00-0x3F. Each kept entry holds the block number in byte 0
                // and the 16 bytes the DLL wrote from byte 1; failed reads are skipped.
                for (byte i = 0x00; i < 0x40; i++)
                {
                    byte[] tmp = new byte[17];
                    if (FEISC_0x80_ReadConfBlock(iReaderHandle, 0xFF, i, ref tmp[1], 0) == 0)
                    {
                        tmp[0] = i;
                        response.Add(tmp);
                    }
                }

                string sTimeoutRead = "";

                FEUSB_GetDevicePara(iDeviceHandle, "TIMEOUT", ref bData[0]);
                sTimeoutRead = (Encoding.UTF8.GetString(bData)).Split('\0')[0];
                // Sets the device TIMEOUT parameter to "6000". The values read before and after
                // are not checked.
                FEUSB_SetDevicePara(iDeviceHandle, "TIMEOUT", "6000");

                FEUSB_GetDevicePara(iDeviceHandle, "TIMEOUT", ref bData[0]);
                sTimeoutRead = (Encoding.UTF8.GetString(bData)).Split('\0')[0];

                //  Convert reader name string to hex code
                ClearBuffer();
                FEUSB_GetScanListPara(iReaderIndex, "Device-ID", ref bData[0]);
                // Device-ID is hex text: "0000A1B2" parses to 0xA1B2.
                nDeviceID = Int32.Parse((Encoding.UTF8.GetString(bData)).Split('\0')[0], System.Globalization.NumberStyles.HexNumber);

                // Check we have the correct handle for the device we have selected
                Int32 iCheckDevHandle = FEUSB_GetDeviceHnd(nDeviceID);


                // Selection succeeds only if the handle looked up by Device-ID equals the handle
                // from the scan list.
                if (iDeviceHandle == iCheckDevHandle)
                {
                    iRetCode = 0;
                }
            }

            if (iRetCode != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Present previsouly selected AES key and key number depending on tag coding for EEPROM access.
        /// </summary>
        /// <param name="sPassWordNumber">Index number of stored password on NTag</param>
        /// <param name="sPassword">Password</param>
        /// <returns>
        /// Status 0, or command error code,
        /// then FEUSB DLL error code,
        /// then FEISC DLL error code.
        /// 
        /// Valid error codes from Feig readers range from -1200 to -1231 and 0x21 to 0x26 range. However, a null response indicates an
        /// error with the transparent commands and requires a retry with the plain command.
        /// 
        /// Since the presented error codes are simply floating point numbers, there can be a overlap between raw data codes and
        /// error codes.
        /// </returns>
        public static Int32 NFC_PresentPassword(string sPassWordNumber, string sPassword)
        {
            if (useTransparent )
            {
                return Cmd_TransparentPresentPassword(sPassWordNumber, sPassword);
            }
            return Cmd_PresentPassword(sPassWordNumber, sPassword);
        }

        /// <summary>
        /// Commands reader to submit the password to gain EEPROM write access for the current tag identified.
        /// </summary>
        /// <param name="sPassWordNumber">Index number of stored password</param>
        /// <param name="sPassword">The password to supply</param>
        /// <returns>0 on success, otherwise a DLL error code</returns>
        private static Int32 Cmd_PresentPassword(string sPassWordNumber, string sPassword)
        {
            // sLocalUID must hold 16 hex characters from a successful UID read, or parsing throws.
            // Layout: [0] command, [1], [2-9] UID in stored order, [10] password number, [11-14]
            // password.
            Int32 iRetCode = -1;

            if (sPassword.Length == 8)
            {
                byte[] writeDataBuffer = new byte[15];

                int iRspLength = 0, i;
                ushort j;

                // UID characters 2-3 are passed as the manufacturer argument of the custom
                // command.
                byte cBusAdr = Convert.ToByte(sLocalUID.Substring(2, 2), 16);
                writeDataBuffer[0] = 0xB3; // Command code
                writeDataBuffer[1] = 0x01; // Manufacturer 01, TI

                int len = sLocalUID.Length;
                for (i = 0; i < len; i += 2)
                {
                    writeDataBuffer[2 + i / 2] = Convert.ToByte(sLocalUID.Substring(i, 2), 16);
                }

                // Use instruction inside ISOCustAndProp command
                writeDataBuffer[10] = Convert.ToByte(sPassWordNumber.Substring(0, 2), 16);

                len = sPassword.Length;
                for (j = 0; j < len; j += 2)
                {
                    writeDataBuffer[11 + j / 2] = Convert.ToByte(sPassword.Substring(j, 2), 16);
                }

                int iDataFormat = 0;

                ClearBuffer();
                ClearBufferbRspData();

                iRetCode = FEISC_0xB1_ISOCustAndPropCmd(iReaderHandle, 0xFF, cBusAdr, ref writeDataBuffer[0], writeDataBuffer.Length,
                                                       out bRspData[0], out iRspLength, iDataFormat);
                if (iRetCode == 0)
                {
                    if (iRspLength > 0)
                    {

                        string sAnswer = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0];
                    }
                }
            }
            return iRetCode;
        }
        /// <summary>
        /// Commands reader to submit the password to gain EEPROM write access for the current tag identified using transparent commands.
        /// </summary>
        /// <param name="sPassWordNumber">Index number of stored password</param>
        /// <param name="sPassword">The password to supply</param>
        /// <returns>0 on success, otherwise a DLL error code</returns>
        private static Int32 Cmd_TransparentPresentPassword(string sPassWordNumber, string sPassword)
        {
            Int32 iRetCode = -1;

            // The password is 8 or 16 hex characters (4 or 8 bytes), giving an 18- or 22-byte
            // request: 14 bytes of header, UID and number, plus the password. Any other length
            // returns -1 without sending.
            if (sPassword.Length == 8 || sPassword.Length == 16)
            {
                
                byte[] writeData;

                if (sPassword.Length == 8)
                {
                    writeData = new byte[18];
                }
                else 
                { // 16
                    writeData = new byte[22];
                }

                int writeDataLen = writeData.Length;

                writeData[0] = 0x00;
                writeData[1] = 0x00;
                writeData[2] = 0x22;
                writeData[3] = 0xB3; // Command code
                writeData[4] = Convert.ToByte(sLocalUID.Substring(2, 2), 16);

                // Reversed UID
                int len = sLocalUID.Length;
                // UID bytes are placed in reverse order: "0102030405060708" becomes 08 07 06 05 04
                // 03 02 01 at [5-12].
                for (int i = 0; i < len; i += 2)
                {
                    writeData[5 + i / 2] = Convert.ToByte(sLocalUID.Substring(sLocalUID.Length - 2 - i, 2), 16);
                }

                // Use instruction inside ISOCustAndProp command
                writeData[13] = Convert.ToByte(sPassWordNumber.Substring(0, 2), 16);

                // Password bytes follow in the given order: "A1B2C3D4" gives A1 B2 C3 D4.
                len = sPassword.Length;
                for (ushort j = 0; j < len; j += 2)
                {
                    writeData[14 + j / 2] = Convert.ToByte(sPassword.Substring(j, 2), 16);
                }

                byte cBusAdr = 0xFF;
                Int32 iMode = 2;
                Int32 iRspLength = 0x18;
                Int32 iRspLen = 0;
                Int32 iDataFormat = 0;
                
                ClearBuffer();
                ClearBufferbRspData();

                // Arguments by position: 0xFF bus address, mode 2, expected reply length 0x18.
                iRetCode = FEISC_0xBF_ISOTranspCmd(iReaderHandle, cBusAdr, iMode, iRspLength,  ref writeData[0], writeDataLen,
                                                            ref bRspData[0], ref iRspLen, iDataFormat);

                if (iRetCode != 0)
                {
                    // A nonzero first reply byte replaces the DLL code. The result may then be a
                    // positive byte from the reply rather than a negative DLL code.
                    if (bRspData[0] != 0x00)
                    {
                        // Set return code to the error code that the reader DLL responds with
                        iRetCode = bRspData[0];

                        // Means Password Mode Not Read And Write, or mode wrong?
                        if ( bRspData[0] == 0x0F )
                        {
                        }
                    }
                    else
                    {
                        byte[] status = new byte[128];
                        FEISC_GetStatusText((byte)iRetCode, ref status[0]);
                    }
                }
            }
            return iRetCode;
        }

        /// <summary>
        /// Start the command to retreive the UID of the current tag being hovered over.
        /// </summary>
        /// <returns>string, UID or an error message</returns>
        public static string NFC_ReadUID()
        {
            if (useTransparent)
            {
                byte cBusAdr = 0xFF;

                // An RF reset runs before every transparent inventory.
                FEISC_0x69_RFReset(iReaderHandle, cBusAdr);
                return Cmd_TransparentReadUID();
            }
            return Cmd_ReadUID();
        }

        /// <summary>
        /// Runs the DLL ReadUID command on the current tag
        /// </summary>
        /// <returns>string, UID or an error message</returns>
        public static string Cmd_ReadUID()
        {
            // sLocalUID is set to UID_INVALID_TEXT first and stays so on any failure. Later
            // commands read their UID bytes from it.
            Int32 iRetCode = 0;
            sLocalUID = UID_INVALID_TEXT;

            Byte cBusAdress = 0xFF;
            Byte[] data = new byte[2];
            data[0] = 0x01; // Inventory
            data[1] = 0x00;
            Int32 datalen = 2;
            Int32 iRspLength = 0, iDataFormat = 0;

            ClearBuffer();
            ClearBufferbRspData();
            iRetCode = FEISC_0xB0_ISOCmd(iReaderHandle, cBusAdress, ref data[0], datalen, out bRspData[0], out iRspLength, iDataFormat);
                
            if (iRetCode == 0x00)
            {
                if (iRspLength > 0)
                {
                    // iDataFormat is 0, so the binary branch runs: reply bytes 3-10 become 16
                    // uppercase hex digits in received order.
                    if (iDataFormat > 0)
                    {
                        sLocalUID = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0].Substring(6, 16);
                    }
                    else
                    {
                        sLocalUID = BitConverter.ToString(bRspData).Replace("-", "").Substring(6, 16);
                    }
                }
            }
            else
            {
                // Error texts from the reader and USB layers are stored in sAnswer, the later one
                // overwriting the earlier. The return value is still sLocalUID.
                Int32 iErrorCode = 0;

                ClearBuffer();
                ClearBufferbRspData();
                if (FEISC_GetLastError(iReaderHandle, ref iErrorCode, ref bRspData[0]) == 0)
                {
                    if (iErrorCode != 0)
                    {
                        ClearBuffer();
                        ClearBufferbRspData();
                        if (FEISC_GetErrorText(iErrorCode, ref bRspData[0]) == 0)
                        {
                            sAnswer = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0];
                        }
                    }
                }
                ClearBuffer();
                ClearBufferbRspData();
                if (FEUSB_GetLastError(0, ref iErrorCode, ref bRspData[0]) == 0)
                {
                    if (iErrorCode != 0)
                    {
                        ClearBuffer();
                        ClearBufferbRspData();
                        if (FEUSB_GetErrorText(iErrorCode, ref bRspData[0]) == 0)
                        {
                            sAnswer = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0];
                        }
                    }
                }
                // -1130 starts an escalating recovery: a CPU reset, then a system reset if that
                // fails, then closing, rescanning and reopening the USB device with an RF reset.
                // The 5-second sleep follows every -1130, even when the first reset succeeds, and
                // it blocks the calling thread.
                if ( iRetCode == -1130) // No tag
                {
                    FEISC_GetErrorText(iRetCode, ref bRspData[0]);
                    string sErrorText = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0];

                    FEUSB_GetErrorText(iRetCode, ref bRspData[0]);
                    string sErrorText2 = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0];

                    int ret = 0;

                    ret = FEISC_0x63_CPUReset(iReaderHandle, cBusAdress);
                    if (ret != 0)
                    {
                        ret = FEISC_0x64_SystemReset(iReaderHandle, cBusAdress, 0x00);
                        if (ret != 0)
                        {
                            // Nothing seems to work, try resetting the USB device
                            FEUSB_CloseDevice(iDeviceHandle);
                            // FEUSB_Init clears and rebuilds the reader-name list, so indexes
                            // saved earlier may no longer match.
                            ret = FEUSB_Init();
                            ret = FEUSB_OpenDevice(iDeviceHandle);
                            ret = FEISC_0x69_RFReset(iReaderHandle, cBusAdress);
                            sLocalUID = UID_INVALID_TEXT;
                        }
                    }

                    // At some point during the shutdown operation, the reader starts producing this response on
                    // most runs, so slow down polling a little
                    Thread.Sleep(5000);
                }
            }
            return sLocalUID;
        }
        /// <summary>
        /// Runs the transparent ReadUID command on the current tag
        /// </summary>
        /// <returns>string, UID or an error message</returns>
        public static string Cmd_TransparentReadUID()
        {

            // The request is 3 header bytes, the inventory command and a zero byte, 5 in all.
            sLocalUID = UID_INVALID_TEXT;
            Int32 iErrorCode = 0;
            Byte cBusAdr = 0xFF;
            Int32 iReadLength = 0;
            byte[] writeData = new byte[5]; // 0x00, 0x00, 0x26, 0x01, 0x00
            Int32 iWriteLength = writeData.Length; //  5

            writeData[0] = 0x00;
            writeData[1] = 0x00;
            writeData[2] = 0x26;
            writeData[3] = 0x01; // Inventory
            writeData[4] = 0x00;

            Byte iMode = 0xFF;
            Int32 iRspLength = 2;
            Int32 iRspLen = 0x60;
            Int32 iDataFormat = 0;

            ClearBuffer();
            ClearBufferbRspData();

            // Arguments by position: 0xFF bus address, mode 2, reply length 0x60.
            iErrorCode = FEISC_0xBF_ISOTranspCmd(iReaderHandle, iMode, iRspLength, iRspLen, ref writeData[0], iWriteLength, ref bRspData[0], ref iReadLength, iDataFormat);

            // If no error read UID
            if (iErrorCode == 0x00 )
                { 
                    if (iReadLength > 0)
                    {
                        if (iDataFormat > 0)
                        {
                            sLocalUID = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0].Substring(6, 16);
                        }
                        else
                        {
                            // Reverses the first iReadLength bytes, then takes reversed bytes 2-9.
                            // With 12 received bytes, received bytes 9 down to 2 form the text,
                            // and the last two received bytes are dropped.
                            Array.Reverse(bRspData, 0, iReadLength);
                            sLocalUID = BitConverter.ToString(bRspData).Replace("-", "").Substring(4, 16);
                        }
                    }
                }
                else
                {
                    // Check reader class errors
                    Int32 iErrorCodeR = 0;
                    ClearBuffer();
                    if (FEISC_GetLastError(iReaderHandle, ref iErrorCodeR, ref bRspData[0]) == 0)
                    {
                        if (iErrorCodeR != 0)
                        {
                            ClearBuffer();
                            if (FEISC_GetErrorText(iErrorCodeR, ref bRspData[0]) == 0)
                            {
                                sAnswer = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0];
                            }
                        }
                    }

                    // Check device class errors
                    ClearBuffer();
                    if (FEUSB_GetLastError(0, ref iErrorCodeR, ref bRspData[0]) == 0)
                    {
                        if (iErrorCodeR != 0)
                        {
                            ClearBuffer();
                            ClearBufferbRspData();
                            if (FEUSB_GetErrorText(iErrorCodeR, ref bRspData[0]) == 0)
                            {
                                sAnswer = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0];
                            }
                        }
                    }

                // This appears to happen when the reader runs out of time to communicate with a tag
                if (iErrorCode == -1130) // No tag
                {
                    FEISC_GetErrorText(iErrorCode, ref bRspData[0]); // -1130 Tag Lost or no data'
                    string sErrorText = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0];

                    FEUSB_GetErrorText(iErrorCode, ref bRspData[0]); // -1130 Tag Lost or no data'
                    string sErrorText2 = (Encoding.UTF8.GetString(bRspData)).Split('\0')[0];

                    int ret = 0;
                    // Same recovery steps and 5-second pause as in Cmd_ReadUID.
                    ret = FEISC_0x63_CPUReset(iReaderHandle, cBusAdr);
                    if (ret != 0)
                    {
                        ret = FEISC_0x64_SystemReset(iReaderHandle, cBusAdr, 0x00);
                        if (ret != 0)
                        {
                            // Nothing seems to work, try resetting the USB device
                            FEUSB_CloseDevice(iDeviceHandle);
                            ret = FEUSB_Init();
                            ret = FEUSB_OpenDevice(iDeviceHandle);
                            ret = FEISC_0x69_RFReset(iReaderHandle, cBusAdr);
                            sLocalUID = UID_INVALID_TEXT;
                        }
                    }

                    // At some point during the shutdown operation, the reader starts producing this response on
                    // most runs, so slow down polling a little
                    Thread.Sleep(5000);
                }
            }
            return sLocalUID;
        }

        /// <summary>
        /// Read the tag system information
        /// </summary>
        /// <param name="SysInfo">SystemInfo structure to store information in</param>
        /// <returns>True on successful read, else false</returns>
        public static bool NFC_GetSystemInfo(ref SystemInfo SysInfo)
        {
            if (useTransparent)
            {
                return Cmd_TransparentGetSystemInfo(ref SysInfo);
            }
            return Cmd_GetSystemInfo(ref SysInfo);
        }

        /// <summary>
        /// Run system information command on the current tag
        /// </summary>
        /// <param name="SysInfo">SystemInfo structure to store information in</param>
        /// <returns>True on successful read, else false</returns>
        public static bool Cmd_GetSystemInfo(ref SystemInfo SysInfo)
        {
            // Clears iMemSize and bIcRef first. They are set again only when the command returns
            // 0.
            SysInfo.blInfoOK = false;
            iMemSize = 0;
            bIcRef = 0;

            Byte cBusAdr = 0xFF;
            byte[] writeData = new byte[10];
            writeData[0] = 0x2B; // Get system info
            writeData[1] = 0x01; // Flags

            // sLocalUID must be 16 hex characters to fill bytes 2-9; its bytes go in stored order.
            for (int i = 0; i < sLocalUID.Length; i += 2)
            {
                writeData[2 + i / 2] = Convert.ToByte(sLocalUID.Substring(i, 2), 16);
            }

            Int32 iReqLen = writeData.Length;
            Int32 iDataFormat = 0x00;
            Int32 iRspLength = 0;

            ClearBuffer();
            ClearBufferbRspData();
            int iError = FEISC_0xB0_ISOCmd(iReaderHandle, cBusAdr, ref writeData[0], iReqLen, out bRspData[0], out iRspLength, iDataFormat);

            if (iError == 0)
            {
                // 14-byte reply with a two-byte memory size, high byte first: [11]=0x01 and
                // [12]=0xFF give 511.
                if (iRspLength == 14)
                {
                    SysInfo.sUid = sLocalUID;
                    SysInfo.bDSFID = bRspData[9];
                    SysInfo.bBlockSize = bRspData[10];
                    SysInfo.usMemSize = (UInt16)(bRspData[11] * 256 + bRspData[12]);
                    SysInfo.bIC = bRspData[13];
                    SysInfo.blInfoOK = true;
                }
                else if (iRspLength == 13)
                {
                    SysInfo.sUid = sLocalUID;
                    SysInfo.bDSFID = bRspData[9];
                    SysInfo.bBlockSize = bRspData[10];
                    SysInfo.usMemSize = bRspData[11];
                    SysInfo.bIC = bRspData[12];
                    SysInfo.blInfoOK = true;
                    // IC 0x26 with a one-byte size is reported as 0x01FF.
                    if (SysInfo.bIC == 0x26) SysInfo.usMemSize = 0x01FF;
                }
                else
                {
                    // Shouldnt get here
                }
                // These are updated whenever the command returns 0, even if the reply length
                // matched neither layout.
                iMemSize = SysInfo.usMemSize;
                bIcRef = SysInfo.bIC;
            }

            return SysInfo.blInfoOK;
        }

        /// <summary>
        /// Gets system information on the currently visible tag from active reader using transparent commands.
        /// </summary>
        /// <param name="SysInfo">System information structure</param>
        /// <returns>True if success, otherwise false</returns>
        private static bool Cmd_TransparentGetSystemInfo(ref SystemInfo SysInfo)
        {
            // Tries up to four requests in turn, and later successes overwrite fields set by
            // earlier ones.
            Byte cBusAdr = 0xFF;
            Int32 iReturn = 0;
            byte[] writeData = new byte[5];
            SysInfo.blInfoOK = false;
            SysInfo.bBlockSize = 0;

            Int32 length = 4;
            writeData[0] = 0x00;
            writeData[1] = 0x00;
            writeData[2] = 0x0A;
            writeData[3] = 0x2B; // Get System Info


            // By position, iLen1 is the mode and iLen2 the expected reply length.
            Int32 iLen1 = 2;
            Int32 iLen2 = 0x90; // 144
            Int32 iReadLen = 0;
            Int32 iDataFormat = 0;

            ClearBuffer();
            ClearBufferbRspData();
            iReturn = FEISC_0xBF_ISOTranspCmd(iReaderHandle, cBusAdr, iLen1, iLen2, ref writeData[0], length, ref bRspData[0], ref iReadLen, iDataFormat);

            // If the command failed try other method
            if (iReturn == 0)
            {
                SysInfo.sUid = sLocalUID;
                SysInfo.bDSFID = bRspData[10];
                SysInfo.bBlockSize = bRspData[14];
                // The memory size here is low byte first: [12]=0xFF and [13]=0x01 give 511, the
                // reverse of Cmd_GetSystemInfo.
                SysInfo.usMemSize = (ushort)(bRspData[13] * 256 + bRspData[12]);
                SysInfo.bIC = bRspData[15];
                SysInfo.blInfoOK = true;
            }
            else
            {
                // The retry uses a different third header byte and a shorter reply length. This
                // layout has a one-byte size, with the block size at [13].
                writeData[2] = 0x02;
                iLen2 = 0x88; // 136
                // Command response doesnt contain block size
                ClearBuffer();
                ClearBufferbRspData();
                iReturn = FEISC_0xBF_ISOTranspCmd(iReaderHandle, cBusAdr, iLen1, iLen2, ref writeData[0], length, ref bRspData[0], ref iReadLen, iDataFormat);

                if (iReturn == 0)
                {
                    SysInfo.sUid = sLocalUID;
                    SysInfo.bDSFID = bRspData[10];
                    SysInfo.bBlockSize = bRspData[13];
                    SysInfo.usMemSize = bRspData[12];
                    SysInfo.bIC = bRspData[14];
                    SysInfo.blInfoOK = true;
                }
            }

            // If blocksize still not retrieved try other method
            if (SysInfo.bBlockSize != 3)
            {
                // Runs when the block size is not 3, which includes the case where both reads
                // above failed, since bBlockSize was set to 0 at the start.
                length = 0x05;
                writeData[3] = 0x3B; // Get Multi Block Security Status
                writeData[4] = 0x1F;
                iLen2 = 0x90; // 144

                // Command response contains block size
                ClearBuffer();
                ClearBufferbRspData();
                iReturn = FEISC_0xBF_ISOTranspCmd(iReaderHandle, cBusAdr, iLen1, iLen2, ref writeData[0], length, ref bRspData[0], ref iReadLen, iDataFormat);
                if (iReturn == 0)
                {
                    SysInfo.sUid = sLocalUID;
                    SysInfo.bDSFID = bRspData[10];
                    SysInfo.bBlockSize = bRspData[14];
                    SysInfo.usMemSize = (ushort)(bRspData[13] * 256 + bRspData[12]);
                    SysInfo.bIC = bRspData[15];
                    SysInfo.blInfoOK = true;
                }
                else
                {
                    // Older ST tags don't report block size
                    length = 4;
                    // This last request sets only DSFID and IC. blInfoOK keeps its earlier value,
                    // and the block size is not updated.
                    writeData[3] = 0x2B;
                    iLen2 = 0x78;
                    ClearBuffer();
                    ClearBufferbRspData();
                    iReturn = FEISC_0xBF_ISOTranspCmd(iReaderHandle, cBusAdr, iLen1, iLen2, ref writeData[0], length, ref bRspData[0], ref iReadLen, iDataFormat);
                    if (iReturn == 0)
                    {
                        SysInfo.sUid = sLocalUID;
                        SysInfo.bDSFID = bRspData[10];
                        SysInfo.bIC = bRspData[12];
                        byte cBusAddress = Convert.ToByte(sLocalUID.Substring(2, 2), 16);
                    }
                    else
                    {
                        byte[] status = new byte[128];
                        FEISC_GetStatusText((byte)iReturn, ref status[0]);
                    }
                }
            }

            // ST tags do not respond correctly to memsize here
            if ((SysInfo.bIC == 0xB9) || (SysInfo.bIC == 0x37) || (SysInfo.bIC == 0x17) || (SysInfo.bIC == 0x26) ||
                (SysInfo.bIC == 0x9B) || (SysInfo.bIC == 0x17))
            {
                // Overrides the size for the listed IC values after any of the reads, even when
                // none succeeded.
                SysInfo.usMemSize = 0x01FF;
            }

            // Unlike Cmd_GetSystemInfo, the static values change only on success; after a failure
            // the previous tag's values remain.
            if (SysInfo.blInfoOK)
            {
                iMemSize = SysInfo.usMemSize;
                bIcRef = SysInfo.bIC;
            }

            return SysInfo.blInfoOK;
        }

        /// <summary>
        /// Read block contents from the given address
        /// </summary>
        /// <param name="iAddress">Address on tag to read from. 00-FF for standard tags, 0000-FFFF for ST tags. </param>
        /// <returns>String containing block contents or error</returns>
        public static string NFC_ReadBlock(UInt16 iAddress)
        {
            // ICs in bIC_REF_ST25DV use the transparent read above address 0xFF. The entries at
            // positions 1 and 5 of that list use it at any address, and everything else uses the
            // ISO command.
            if ( ((Array.IndexOf(bIC_REF_ST25DV, bIcRef))!=-1 && iAddress>0xFF) || 
                  (Array.IndexOf(bIC_REF_ST25DV, bIcRef) == 0x01) || (Array.IndexOf(bIC_REF_ST25DV, bIcRef) == 0x05))
            {
                return Cmd_TransparentReadMultipleBlocks(iAddress);
            }
            return Cmd_ReadMultipleBlocks(iAddress);
        }

        /// <summary>
        /// Read from the EEPROM of a tag
        /// This is done by reading from a address on the tag.
        /// </summary>
        /// <param name="iAddress">Address on tag either 0000 - 01FF or 00-FF</param>
        /// <returns>4 byte string in hex format</returns>
        private static string Cmd_ReadMultipleBlocks(UInt16 iAddress)
        {

            Int32 iErrorCode = 0;
            // The request is 12 bytes, or 14 bytes when iMemSize exceeds 0xFF.
            byte[] writeData = new byte[12];
            if (iMemSize > 0xff) writeData = new byte[14];
            Int32 iReqLen = writeData.Length;

            // BitConverter gives the low byte first on little-endian hosts: 0x0123 gives
            // aAdd[0]=0x23 and aAdd[1]=0x01.
            byte[] aAdd = BitConverter.GetBytes(iAddress);


            // UID LSB
            Int32 iLength = sLocalUID.Length;
            for (Int32 i = 0; i < iLength; i += 2)
            {
                writeData[2 + i / 2] = Convert.ToByte(sLocalUID.Substring(i, 2), 16);
            }

            if (iMemSize > 0xff)
            {
                writeData[0] = 0x23; // Command code
                writeData[1] = 0x21; // Flags
                writeData[10] = 0x03; // Addressed Read
                writeData[11] = aAdd[1]; // Address MSB
                writeData[12] = aAdd[0]; // Address LSB
                writeData[13] = (byte)01; // Number of blocks, custom firmware can only read one block.
                iReqLen = 14;
            } else
            {
                // Plus 2 bytes
                writeData[0] = 0x23; // Command code
                writeData[1] = 0x01; // Flags
                writeData[10] = aAdd[0]; // Address LSB
                writeData[11] = 01; // Number of blocks, custom firmware can only read one block.
                iReqLen = 12;
            }

            Int32 iRspLength = 0x00; // controls error checking
            Int32 iDataFormat = 0x00; // data in asci mode

            ClearBuffer();
            ClearBufferbRspData();
            iErrorCode = FEISC_0xB0_ISOCmd(iReaderHandle, 0xFF, ref writeData[0], iReqLen, out bRspData[0], out iRspLength, iDataFormat);

            if (iErrorCode == 0x00)
            {
                StringBuilder sb = new StringBuilder(8);

                UInt16 index = 3;
                for (UInt16 j = 0; j < 1; j++) // We are reading one block - for context, multiple blocks are read correctly but still one by one
                {   // For navigating each reply block - each block must be seperated, but we are reading one block
                    // Block data starts at reply byte 3 and is reversed: bytes 11 22 33 44 give
                    // "44332211".
                    sb.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bRspData[index + 3], bRspData[index + 2], bRspData[index + 1], bRspData[index]);
                    index += 5;
                }
                sAnswer = sb.ToString();
            }
            else
            {
                // Errors come back as the text "Error : <code>", so callers must tell them apart
                // from 8-digit block data.
                sAnswer = string.Format("Error : {0}",iErrorCode);
            }

            return sAnswer;
        }
        /// <summary>
        /// Read from the EEPROM of a tag using transparent command
        /// This is done by reading from a address on the tag.
        /// </summary>
        /// <param name="iAddress">Address on tag either 0000 - 01FF or 00-FF</param>
        /// <returns>4 byte string in hex format</returns>
        private static string Cmd_TransparentReadMultipleBlocks(UInt16 iAddress)
        {

            Int32 iErrorCode = 0;
            byte[] writeData = new byte[16];
            Int32 iWriteLen = writeData.Length;


            byte[] aAdd = BitConverter.GetBytes(iAddress);

            // UID, (possibly) unnecesary?
            Int32 iLength = sLocalUID.Length;
            for (Int32 i = 0; i < iLength; i += 2)
            {
                // UID bytes are reversed into [4-11], as in Cmd_TransparentPresentPassword.
                writeData[4 + i / 2] = Convert.ToByte(sLocalUID.Substring(sLocalUID.Length - 2 - i, 2), 16);
            }

            writeData[0] = 0x00;
            writeData[1] = 0x00;
            writeData[2] = 0x22;
            writeData[3] = 0x33; // Command code
            writeData[12] = aAdd[0]; // Address LSB
            writeData[13] = aAdd[1]; // Address MSB
            writeData[14] = 0; // Number of blocks
            writeData[15] = 0; // NbU


            Byte iMode = 0xFF;
            Int32 iRspLength = 0x01; // controls error checking
            Int32 iMaxRspLen = 0x38;
            Int32 iReadLen = 0;
            Int32 iDataFormat = 0x00; // data in asci mode

            ClearBuffer();
            ClearBufferbRspData();

            // Arguments by position: 0xFF bus address, mode 1, reply length up to 0x38.
            iErrorCode = FEISC_0xBF_ISOTranspCmd(iReaderHandle, iMode, iRspLength, iMaxRspLen, ref writeData[0], iWriteLen, ref bRspData[0], ref iReadLen, iDataFormat);

            if (iErrorCode == 0x00)
            {
                StringBuilder sb = new StringBuilder(8);
                UInt16 index;

                // Just one lot of readdata
                index = 1;
                // Data starts at reply byte 1 and keeps received order, unlike the reversed
                // standard read: 11 22 33 44 gives "11223344".
                sb.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bRspData[index],
                    bRspData[index + 1], bRspData[index + 2], bRspData[index + 3]);

                sAnswer = sb.ToString();
            }
            else
            {
                sAnswer = string.Format("Error : {0}", iErrorCode);
            }

            return sAnswer;
        }

        /// <summary>
        /// Write one, or many test blocks to the current tag
        /// </summary>
        /// <param name="iAddress">Address on the tag, 00-FF for standard tags, 0000-FFFF for ST tags</param>
        /// <param name="sData">String representation of test block to write</param>
        /// <returns>0 on success else error code from DLL</returns>
        public static Int32 NFC_WriteBlocks(UInt16 iAddress, string sData)
        {
            // The extended write is used only above 0xFF for ICs in bIC_REF_ST25DV. Unlike
            // NFC_ReadBlock, list positions 1 and 5 use the standard write at low addresses.
            if ( ((Array.IndexOf(bIC_REF_ST25DV, bIcRef))!=-1 && iAddress > 0xFF) )
            {
                return Cmd_ExtendedWriteMultipleBlocks(iAddress, sData);
            }

            return Cmd_WriteMultipleBlocks(iAddress, sData);
        }

        /// <summary>
        /// Commads the tag to write an EEPROM block. NFC tags write to EEPROM
        /// through this mechanism. It is driven by address, i.e. an address on the tag is
        /// supplied and the data inserted there.
        /// </summary>
        /// <param name="iAddress">Address to write data (Hex value only).</param>
        /// <param name="sData">4 Byte data to write (Hex value only).</param>
        /// <returns>Error Status, 0 if Success</returns>
        private static Int32 Cmd_WriteMultipleBlocks(UInt16 iAddress, string sData)
        {
            // sData must be an even number of hex characters, at least 8, and only its first 4
            // bytes are sent. sLocalUID must be 16 hex characters.
            byte[] writeData = new byte[17];
            if (iMemSize > 0xff) writeData = new byte[19];
            Int32 iReqLen = writeData.Length;
            byte[] aAdd = BitConverter.GetBytes(iAddress);
            byte[] tagData;
            int len = sLocalUID.Length;
            for (int i = 0; i < len; i += 2)
            {
                writeData[2 + i / 2] = Convert.ToByte(sLocalUID.Substring(i, 2), 16);
            }

            tagData = new byte[sData.Length / 2];
            for (UInt16 i = 0; i < sData.Length; i += 2)
            {
                tagData[i / 2] = Convert.ToByte(sData.Substring(i, 2), 16);
            }

            if (iMemSize > 0xff)
            {
                writeData[0] = 0x24; // Command code
                writeData[1] = 0x21; // Flags
                writeData[10] = 0x03; // Addressed Write
                writeData[11] = aAdd[1]; // Address MSB
                writeData[12] = aAdd[0]; // Address LSB
                writeData[13] = 0x01; // Number of blocks, custom firmware can only write one block. Probably (hopefully) not transactional
                writeData[14] = 0x04; // 4 Bytes
                // Data bytes go in reverse order in both branches: "11223344" is sent as 44 33 22
                // 11.
                writeData[15] = tagData[3];
                writeData[16] = tagData[2];
                writeData[17] = tagData[1];
                writeData[18] = tagData[0];
            } else
            {
                writeData[0] = 0x24; // Command code
                writeData[1] = 0x01; // Flags
                writeData[10] = aAdd[0]; // Address LSB
                writeData[11] = 0x01; // Number of blocks, custom firmware can only write one block. Probably (hopefully) not transactional
                writeData[12] = 0x04; // 4 Bytes
                writeData[13] = tagData[3];
                writeData[14] = tagData[2];
                writeData[15] = tagData[1];
                writeData[16] = tagData[0];
            }

            int iRspCode = 0x00;
            int iDataFormat = 0x00;

            ClearBuffer();
            ClearBufferbRspData();
            // The reply length lands in iRspCode and is discarded; only the DLL code is returned.
            return FEISC_0xB0_ISOCmd(iReaderHandle, 0xFF, ref writeData[0], iReqLen, out bRspData[0], out iRspCode, iDataFormat);
        }

        /// <summary>
        /// Commads the tag to write an EEPROM block. NFC tags write to EEPROM
        /// through this mechanism. It is driven by address, i.e. an address on the tag is
        /// supplied and the data inserted there.
        /// </summary>
        /// <param name="iAddress">Address to write data (Hex value only).</param>
        /// <param name="sData">4 Byte data to write (Hex value only).</param>
        /// <returns>Error Status, 0 if Success</returns>
        private static Int32 Cmd_ExtendedWriteMultipleBlocks(UInt16 iAddress, string sData)
        {
            byte[] writeData = new byte[20];

            Int32 iReqLen = writeData.Length;
            byte[] aAdd = BitConverter.GetBytes(iAddress);
            byte[] tagData;

            Int32 iLength = sLocalUID.Length;
            for (Int32 i = 0; i < iLength; i += 2)
            {
                writeData[4 + i / 2] = Convert.ToByte(sLocalUID.Substring(sLocalUID.Length - 2 - i, 2), 16);
            }

            tagData = new byte[sData.Length / 2];
            for (UInt16 i = 0; i < sData.Length; i += 2)
            {
                tagData[i / 2] = Convert.ToByte(sData.Substring(i, 2), 16);
            }

            writeData[0] = 0x00;
            writeData[1] = 0x00;
            writeData[2] = 0x22;
            writeData[3] = 0x34; // Command code
            writeData[12] = aAdd[0]; // Address LSB
            writeData[13] = aAdd[1]; // Address MSB
            writeData[14] = 0x00; // Number of blocks (1, NbU is always 0)
            writeData[15] = 0x00; // Number of blocks (NbU - Number of bytes to update, default to 4. )
            // Data bytes keep the given order here: "11223344" is sent as 11 22 33 44.
            writeData[16] = tagData[0];
            writeData[17] = tagData[1];
            writeData[18] = tagData[2];
            writeData[19] = tagData[3];

            Byte iMode = 0xFF;
            Int32 iRspLength = 0x02;
            Int32 iMaxRspLen = 0x18;
            Int32 iReadLen = 0;
            Int32 iDataFormat = 0x00;

            ClearBuffer();
            ClearBufferbRspData();

            // Arguments by position: 0xFF bus address, mode 2, reply length up to 0x18.
            return FEISC_0xBF_ISOTranspCmd(iReaderHandle, iMode, iRspLength, iMaxRspLen, ref writeData[0], iReqLen, ref bRspData[0], ref iReadLen, iDataFormat);
        }

        /// <summary>
        /// Old command to write for standard tags
        /// </summary>
        /// <param name="addr">Block address</param>
        /// <param name="sBlock">4 Byte data to write (Hex value only)</param>
        /// <returns>Error Status, 0 if Success</returns>
        public static Int32 NFC_WriteBlock(UInt16 addr, string sBlock)
        {
            // The address becomes four hex digits and is sent high byte first: 0x0123 gives
            // [11]=0x01 and [12]=0x23.
            string sAddress = string.Format("{0:X4}", addr);

            // Offset address by 1 to match reader
            Byte[] bLockByte = { 0x00 };
            Byte[] tagData;

            byte[] writeData = new byte[19];

            Int32 iAddrLen = sAddress.Length;
            byte[] aAdd = new byte[iAddrLen / 2];
            for (int i = 0; i < iAddrLen; i += 2)
            {
                aAdd[i / 2] = Convert.ToByte(sAddress.Substring(i, 2), 16);
            }

            string sLockByte = "00";
            iAddrLen = sLockByte.Length;
            bLockByte = new byte[iAddrLen / 2];
            for (int i = 0; i < iAddrLen; i += 2)
            {
                bLockByte[i / 2] = Convert.ToByte(sLockByte.Substring(i, 2), 16);
            }

            // Fixed 19-byte request: command, flags, UID [2-9], [10], address [11-12], [13] = 0x00
            // + 1 = 1, length 4, then the 4 data bytes in reverse order.
            writeData[0] = 0x24; // Command code
            writeData[1] = 0x21; // Flags
            int iDataLen = sLocalUID.Length;
            for (Int32 i = 0; i < iDataLen; i += 2)
            {
                writeData[2 + i / 2] = Convert.ToByte(sLocalUID.Substring(i, 2), 16);
            }


            // Use instruction inside ISOTransp command
            writeData[10] = 0x03; // Write

            writeData[11] = aAdd[0]; // Block no MSB
            writeData[12] = aAdd[1]; // Block no LSB
                                     // NEW ADD ONE FOR LOCK BYTE OFFSET
            writeData[13] = (byte)(bLockByte[0] + 1);
            writeData[14] = 0x04; // 4 Bytes

            iDataLen = sBlock.Length;
            tagData = new byte[iDataLen / 2];
            for (int i = 0; i < iDataLen; i += 2)
            {
                tagData[i / 2] = Convert.ToByte(sBlock.Substring(i, 2), 16);
            }

            writeData[15] = tagData[3];
            writeData[16] = tagData[2];
            writeData[17] = tagData[1];
            writeData[18] = tagData[0];

            Int32 iReqLen = writeData.Length;
            Int32 iRspLength = 0x00;
            Int32 iRspCode = 0x00;

            ClearBuffer();
            // The reply goes to bData, not to bRspData.
            return FEISC_0xB0_ISOCmd(iReaderHandle, 0xFF, ref writeData[0], iReqLen, out bData[0], out iRspLength, iRspCode);
        }

        public static string GetReaderName()
        {
            // Throws ArgumentOutOfRangeException when iSelectedReader is outside the list built by
            // FEUSB_Init, including when that list is empty.
            return sFeigReaderNames[iSelectedReader].ToString();
        }

        void IDisposable.Dispose()
        {
            // Releases nothing: the device and reader handles are static and are closed only by
            // DisconnectReader.
            GC.SuppressFinalize(this);
        }
    }
}
