/*
 * Parses the command line, initialises the matching native library, selects a reader through the
 * factory and checks that a tag UID can be read. The instance methods then use an INFCReader to
 * read the whole tag memory into the static Devicebytes buffer, write single blocks and
 * disconnect. Results live in static fields, so the latest successful call wins.
 */
using System;

namespace NfcEepromFlashTool
{
    public class NFCContentReader
    {
        private const String Invalid = "Invalid";

        public static string DevicenfcReaderUid;
        public static byte[] Devicebytes = null;

        /// <summary>
        /// Returns 0 when a UID was read, -3 for an unrecognised switch and -1 for any other
        /// failure, including caught exceptions.
        /// </summary>
        public static int Main(string[] args)
        {


            try
            {
                Arguments CommandLine = new Arguments();
                // Arguments come in switch/value pairs; a switch without a value indexes past the
                // array, and that exception ends as -1 below.
                for (int i = 0; i < args.Length; i += 2)
                {
                    switch (args[i])
                    {
                        case "/r":
                            CommandLine.reader = args[i + 1];
                            break;
                        case "/id":
                            CommandLine.id = args[i + 1];
                            break;
                        default:
                            return -3;
                    }
                }
                // Only the exact names ST and FEIG initialise a library here; the other names the
                // factory accepts skip this step.
                if (CommandLine.reader == "ST")
                {
                    if (CR95HF_DLL.CR95HF_Init() != 0)
                    {
                        return -1;
                    }
                }
                else if (CommandLine.reader =="FEIG")
                {
                    if (FEUSB_DLL.FEUSB_Init() != 0)
                    {
                        return -1;
                    }
                }

                // The factory returns null for unknown names, so the next call then throws and
                // Main returns -1.
                INFCReader nfcreader = NFCReaderFactory.Instance.SetNFCReader(CommandLine.reader);

                if (!nfcreader.NFC_SelectReader(CommandLine.id))
                {
                    return -1;
                }
                DevicenfcReaderUid = nfcreader.ReadUID();

                if (Invalid == DevicenfcReaderUid)
                {
                    return -1;
                }
            }
            catch
            {
                return -1;
            }

            return 0;
        }

        public int ReadBytes(INFCReader nFCReader)
        {
            try
            {
                SystemInfo sSysInfo = new SystemInfo();

                if (nFCReader.GetSystemInfo(ref sSysInfo) && sSysInfo.blInfoOK)
                {
                    // usMemSize acts as the last block index: a value of 63 gives 64 blocks and a
                    // 256-byte buffer, four bytes per block.
                    byte[] fileBuffer = new byte[(sSysInfo.usMemSize + 1) * 4];

                    // for each block 
                    for (ushort z = 0; z < (sSysInfo.usMemSize + 1); z++)
                    {
                        int blockValue;
                        // Each block arrives as hex text and is stored most significant byte
                        // first, so 0A0B0C0D becomes 0x0A, 0x0B, 0x0C, 0x0D.
                        if (Int32.TryParse(nFCReader.ReadBlock(z), System.Globalization.NumberStyles.HexNumber, null, out blockValue))
                        {
                            fileBuffer[z * 4] = (byte)(blockValue >> 24);
                            fileBuffer[z * 4 + 1] = (byte)(blockValue >> 16);
                            fileBuffer[z * 4 + 2] = (byte)(blockValue >> 8);
                            fileBuffer[z * 4 + 3] = (byte)(blockValue);
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    // Set only after every block parsed, so a failed read leaves the previous
                    // buffer in place.
                    Devicebytes = fileBuffer;
                }
                else
                {
                    return -1;
                }
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        public bool WriteBytes(INFCReader nFCReader, int batchItemAddress, string batchItemPayload)
        {
            bool isWriteSuccessful = false;

            // The address goes through a string into UInt16.Parse, which throws OverflowException
            // outside 0 to 65535; nothing here catches it.
            if (nFCReader.WriteBlock(UInt16.Parse(batchItemAddress.ToString()), batchItemPayload) == 0)
            {
                isWriteSuccessful = true;
            }

            return isWriteSuccessful;
        }

        /// <summary>
        /// Returns the text 0 when the reader reports 0, otherwise null.
        /// </summary>
        public string DisConnectReader(INFCReader nFCReader)
        {
            int displayCount = nFCReader.DisConnectReader();

            if (displayCount == 0)
            {
                return displayCount.ToString();
            }
            return null;
        }
    }
}
