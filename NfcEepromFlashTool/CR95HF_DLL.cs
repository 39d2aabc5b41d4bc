/*
 * Wraps the native CR95HF reader library to drive an NFC tag over USB: it connects the reader,
 * presents and writes tag passwords, reads the UID and system information, and reads or writes
 * memory blocks. Commands are byte arrays of ASCII hex characters, passed by reference to their
 * first element. Most replies land in one shared static buffer that is zeroed before each exchange
 * and then decoded as text, with hex pairs parsed by Convert.ToInt16. CR95HF_Init connects the
 * reader and selects its protocol, while the other methods only send commands. NFC_GetSystemInfo
 * stores the tag's memory size and IC reference in static fields, and the block methods read those
 * fields to choose between one- and two-byte address commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;


namespace NfcEepromFlashTool
{
	/// <summary>
	/// All members are static, so a process drives the reader through one set of shared fields and
	/// one reply buffer.
	/// </summary>
	public class CR95HF_DLL
	{

		#region  DLL Imports...
		#pragma warning disable CA1401    // P/Invokes should not be visble
		#pragma warning disable CA2101    // Specific marshalling for P/Invoke string arguments

		/// <summary>
		/// Each import takes the first array element by ref, which hands the native side a pointer
		/// to the whole array. Callers treat a return of 0 as success, except NFC_ReadBlock, which
		/// accepts any non-negative value.
		/// </summary>
		[DllImport("CR95HF.dll")]
		private static extern Int32 CR95HFDLL_USBconnect();

		[DllImport("CR95HF.dll")]
		private static extern Int32 CR95HFDll_GetDLLrev(ref byte /*HEXASCII*/ sOutput);

		[DllImport("CR95HF.dll")]
		private static extern Int32 CR95HFDll_Select(ref byte /*HEXASCII*/ sInput, ref byte /*HEXASCII*/ sOutput);

		[DllImport("CR95HF.dll")]
		private static extern Int32 CR95HFDll_SendReceive(ref byte /*HEXASCII*/ sInput, ref byte /*HEXASCII*/ sOutput);

		[DllImport("CR95HF.dll")]
		private static extern Int32 CR95HFDll_essai(ref byte /*HEXASCII*/ sOutput);

		[DllImport("CR95HF.dll")]
		private static extern Int32 CR95HFDLL_USBhandlecheck();
		#endregion
		 
		/// <summary>
		/// Memory size from the last NFC_GetSystemInfo call. Above 255, the block commands switch
		/// to a different prefix and send the address as two bytes. It stays 0, which means
		/// one-byte addressing, until system info has been read.
		/// </summary>
		private static ushort usMemSize = 0;
		/// <summary>
		/// Hex pair taken from offset 20 of system-info replies; it starts as "02".
		/// </summary>
		private static string sMfgCode = "02";
		/// <summary>
		/// IC reference from the last NFC_GetSystemInfo call; NFC_ReadBlock looks it up in
		/// bIC_REF_ST25DV.
		/// </summary>
		private static byte bIcRef = 0;
		private const byte IC_REF_NONE = 0;
		/// <summary>
		/// Reply buffer shared by every exchange except NFC_WritePassword; its contents hold only
		/// until the next call.
		/// </summary>
		private static Byte[] bTagResponse = new Byte[512];
		private static readonly byte[] bIC_REF_ST25DV = new byte[] { 0x24, 0x26, 0x38, 0x39, 0x50, 0x51 }; // -I, -I/HOE, ID2, ID2/HOE, IE, IE/HOE

		/// <summary>
		/// Zeroes the reply buffer so that text decoded after a short reply carries no bytes from
		/// an earlier one. NFC_ReadUID relies on these zeros to find where the reply ends.
		/// </summary>
		private static void ClearBuffer()
		{
			for (int iIndex = 0; iIndex < bTagResponse.GetLength(0); iIndex++) bTagResponse[iIndex] = 0;
		}

		#region  Higher Level (useful) Functions...

		#region  Initialise the CR95HF module...
		/// <summary>
		/// Returns the code of the last native call made, so 0 means the connect, test and
		/// protocol-select steps all returned 0.
		/// </summary>
		public static int CR95HF_Init()
		{
			int iErr = -1;
			bool blConnected = true;

			ClearBuffer();
			// The revision call's result is overwritten by the next call, so it never reaches the
			// return value.
			iErr = CR95HFDll_GetDLLrev(ref bTagResponse[0]);

			// A non-zero handle check leads to a connect attempt; when the check returns 0, the
			// connect step is skipped.
			iErr = CR95HFDLL_USBhandlecheck();
			if (iErr != 0) 
			{
				iErr = CR95HFDLL_USBconnect();
				blConnected = true;
			}
			if (iErr == 0) 
			{
				ClearBuffer();
				iErr = CR95HFDll_essai(ref bTagResponse[0]);
											
				if (iErr == 0) 
				{
					if (blConnected) 
					{
						Byte[] sProToSelect = { 0x30, 0x31, 0x30, 0x44 };     // 0x01, 0x0D
						ClearBuffer();
						iErr = CR95HFDll_Select(ref sProToSelect[0], ref bTagResponse[0]);
					}
				}
			}
			return iErr;
		}
		#endregion

		#region NFC_PresentPassword...
		/// <summary>
		/// Builds a 16-byte command from a fixed six-character prefix, the two-character password
		/// number and the eight password characters, which fill the array exactly. If either input
		/// encodes to any other length, the method returns -1 without contacting the reader.
		/// </summary>
		public static int NFC_PresentPassword(string sPassWordNumber, string sPassword)
		{
            int iReturn = -1;

            byte[] sCmd = new Byte[16];
            sCmd[0] = 0x30;
            sCmd[1] = 0x32;
            sCmd[2] = 0x42;
            sCmd[3] = 0x33;
            sCmd[4] = 0x30;
            sCmd[5] = 0x32;
            
            byte[] sPwd = System.Text.Encoding.UTF8.GetBytes(sPassWordNumber);
            if(sPwd.GetLength(0) == 2)
            {
                sCmd[6] = sPwd[0];
                sCmd[7] = sPwd[1];

                byte[] sDiversification = System.Text.Encoding.UTF8.GetBytes(sPassword);
                if(sDiversification.GetLength(0) == 8)
                {
                    Array.Copy(sDiversification, 0, sCmd, 8, sDiversification.GetLength(0));
                    ClearBuffer();
                    iReturn = CR95HFDll_SendReceive(ref sCmd[0], ref bTagResponse[0]);
                    // Transport success alone is not enough: the method returns 0 only when the
                    // decoded reply text also contains "0078F0".
                    if (iReturn == 0)
                    {
                        iReturn = -1;
                        string sTagResponse = null;
                        sTagResponse = System.Text.Encoding.UTF8.GetString(bTagResponse);
                        if (sTagResponse.Contains("0078F0"))
                        {
                            iReturn = 0;
                        }
                    }
                }
            }

			return iReturn;
		}
		#endregion

		#region  NFC_WritePassword...
		/// <summary>
		/// Uses the same layout and length rules as NFC_PresentPassword with a different prefix,
		/// and reports the outcome on the console.
		/// </summary>
		public static int NFC_WritePassword(string sSector, string sPassword)
		{
			int iReturn = -1;
            
            string sTagResponse = "";
			// The reply goes into this local 24-byte array rather than the shared static buffer.
			Byte[] bTagResponse = new Byte[24];

			byte[] sWriteCmd_Part1 = new Byte[16];
			sWriteCmd_Part1[0] = 0x30;
			sWriteCmd_Part1[1] = 0x32;
			sWriteCmd_Part1[2] = 0x42;
			sWriteCmd_Part1[3] = 0x31;
			sWriteCmd_Part1[4] = 0x30;
			sWriteCmd_Part1[5] = 0x32;

			byte[] bSectorAsciiToUse = System.Text.Encoding.UTF8.GetBytes(sSector);
			if (bSectorAsciiToUse.GetLength(0) == 2) 
			{
                sWriteCmd_Part1[6] = bSectorAsciiToUse[0];
                sWriteCmd_Part1[7] = bSectorAsciiToUse[1];

				byte[] bPassToUse = System.Text.Encoding.UTF8.GetBytes(sPassword);
				if (bPassToUse.GetLength(0) == 8) 
				{
					Array.Copy(bPassToUse, 0, sWriteCmd_Part1, 8, bPassToUse.GetLength(0));
					iReturn = CR95HFDll_SendReceive(ref sWriteCmd_Part1[0], ref bTagResponse[0]);
					if (iReturn == 0) {
						iReturn = -1;
						sTagResponse = System.Text.Encoding.UTF8.GetString(bTagResponse);
						if(sTagResponse.Contains("0078F0")) {
							iReturn = 0;
							Console.WriteLine(string.Format("NFC_WritePassword {0} is OK", sPassword));
						}
						else {
							// iReturn is -1 at this point, so the message shows -1 together with
							// the reply text.
							Console.WriteLine(string.Format("Error NFC_WritePassword : {0}, {1}", iReturn, sTagResponse));
						}
					}
					else {
						Console.WriteLine(string.Format("Error NFC_WritePassword : {0}", iReturn));
					}
				}
			}
			return iReturn;
		}
		#endregion

		#region  NFC_ReadBlocks...
		/// <summary>
		/// Sends a multi-block read. sAddr must have at least four characters and sBlocks at least
		/// two, or indexing throws. Only the native result code is returned, and the block data
		/// stays in the shared reply buffer.
		/// </summary>
		public static int? NFC_ReadBlocks(string sAddr, string sBlocks)
		{
			byte[] bAddrAsciiToUse = System.Text.Encoding.UTF8.GetBytes(sAddr);
			byte[] bCountAsciiToUse = System.Text.Encoding.UTF8.GetBytes(sBlocks);
			List<Byte> lstSector0BlockValues = new List<byte>();

			lstSector0BlockValues.Clear();

			// 8 bytes are four prefix characters, two address characters and two count characters;
			// 10 when two address bytes are needed.
			int iLen = 8;
			if (usMemSize > 255)
			{
				iLen = 10;
			}

			byte[] bTagCmd = new Byte[iLen];
			int iPos = 0;
			bTagCmd[iPos++] = 0x30;
			bTagCmd[iPos++] = (usMemSize > 255) ? (byte)0x41 : (byte)0x32;
			bTagCmd[iPos++] = 0x32;
			bTagCmd[iPos++] = 0x33;
			// The low address byte goes first: for sAddr "0123" the command carries "23" and then,
			// on large tags, "01".
			bTagCmd[iPos++] = bAddrAsciiToUse[2];
			bTagCmd[iPos++] = bAddrAsciiToUse[3];
			if (usMemSize > 255) {
				bTagCmd[iPos++] = bAddrAsciiToUse[0];
				bTagCmd[iPos++] = bAddrAsciiToUse[1];
			}
			bTagCmd[iPos++] = bCountAsciiToUse[0];
			bTagCmd[iPos++] = bCountAsciiToUse[1];
			ClearBuffer();
			int iResult = CR95HFDll_SendReceive(ref bTagCmd[0], ref bTagResponse[0]);

			return iResult;
		}
		#endregion

		#region  NFC_ReadBlock...
		/// <summary>
		/// Formats the address as four hex digits and picks one of three commands. ST25DV parts
		/// always get the two-byte address form, other tags get it only when usMemSize exceeds 255,
		/// and otherwise a six-byte command carries just the low byte. For example, address 0x0123
		/// becomes "0123" and is sent as "23" followed by "01".
		/// </summary>
		public static string NFC_ReadBlock(UInt16 iAddress)
		{
			string sReturn = "";

			byte[] bTagCmd = null;
			byte[] bAddrAsciiToUse = System.Text.Encoding.UTF8.GetBytes(string.Format("{0:X4}", iAddress));
			if (Array.IndexOf(bIC_REF_ST25DV, bIcRef) != -1)
			{
				bTagCmd = new Byte[8] { 0x30, 0x32, 0x33, 0x30, bAddrAsciiToUse[2], bAddrAsciiToUse[3], bAddrAsciiToUse[0], bAddrAsciiToUse[1] };
			}
			else
			{
				if (usMemSize > 255)
				{
					bTagCmd = new Byte[8] { 0x30, 0x41, 0x32, 0x30, bAddrAsciiToUse[2], bAddrAsciiToUse[3], bAddrAsciiToUse[0], bAddrAsciiToUse[1] };
				}
				else
				{
					bTagCmd = new Byte[6] { 0x30, 0x32, 0x32, 0x30, bAddrAsciiToUse[2], bAddrAsciiToUse[3] };
				}
			}
			ClearBuffer();
			// If the first hex pair of the reply is 0x80, the method returns the 8 hex characters
			// at offset 6, which are four data bytes. Any other status returns the whole decoded
			// buffer, and a negative result returns an empty string.
			if (CR95HFDll_SendReceive(ref bTagCmd[0], ref bTagResponse[0]) > -1)
			{
				sReturn = Encoding.UTF8.GetString(bTagResponse);
				if (Convert.ToInt16(sReturn.Substring(0, 2), 16) == 0x80)
				{
					sReturn = sReturn.Substring(6, 8);
				}
			}
			return sReturn;
		}
		#endregion

		#region  NFC_WriteBlock...
		/// <summary>
		/// sBlock must hold at least eight hex characters, which are four data bytes, and only the
		/// first eight are sent. The command is 6 header and address bytes plus 8 data bytes, or 16
		/// bytes with a two-byte address.
		/// </summary>
		public static int NFC_WriteBlock(UInt16 sAddr, string sBlock)
		{
			string sAddrString = string.Format("{0:X4}", sAddr);
			byte[] bAddrAsciiToUse = System.Text.Encoding.UTF8.GetBytes(sAddrString);
			
			byte[] bBlockAsciiToUse = System.Text.Encoding.UTF8.GetBytes(sBlock);
			List<Byte> lstSector0BlockValues = new List<byte>();

			lstSector0BlockValues.Clear();

			int iLen = 14;
			if (usMemSize > 255) {
				iLen = 16;
			}

			byte[] bTagCmd = new Byte[iLen];
			int iPos = 0;
			bTagCmd[iPos++] = 0x30;
			bTagCmd[iPos++] = (usMemSize > 255) ? (byte)0x41 : (byte)0x32;
			bTagCmd[iPos++] = 0x32;
			bTagCmd[iPos++] = 0x31;
			bTagCmd[iPos++] = bAddrAsciiToUse[2];
			bTagCmd[iPos++] = bAddrAsciiToUse[3];
			if (usMemSize > 255) {
				bTagCmd[iPos++] = bAddrAsciiToUse[0];
				bTagCmd[iPos++] = bAddrAsciiToUse[1];
			}
			bTagCmd[iPos++] = bBlockAsciiToUse[0];
			bTagCmd[iPos++] = bBlockAsciiToUse[1];
			bTagCmd[iPos++] = bBlockAsciiToUse[2];
			bTagCmd[iPos++] = bBlockAsciiToUse[3];
			bTagCmd[iPos++] = bBlockAsciiToUse[4];
			bTagCmd[iPos++] = bBlockAsciiToUse[5];
			bTagCmd[iPos++] = bBlockAsciiToUse[6];
			bTagCmd[iPos++] = bBlockAsciiToUse[7];

			ClearBuffer();
			int iResult = CR95HFDll_SendReceive(ref bTagCmd[0], ref bTagResponse[0]);
			return iResult;
		}
		#endregion


		#region  NFC_ReadUID...
		/// <summary>
		/// Sends a fixed six-character command up to ten times and keeps the first reply whose
		/// result is 0. It returns "Invalid" unless every check below passes.
		/// </summary>
		public static string NFC_ReadUID()
		{
			string sUID = "Invalid";
			string sReturn = "";

            int iResult = -1;
			byte[] bTagCmd = new Byte[6] { 0x32, 0x36, 0x30, 0x31, 0x30, 0x30 };

            int iErrNumber = 10;
            while (iErrNumber-- > 0)
            {
                ClearBuffer();
                iResult = CR95HFDll_SendReceive(ref bTagCmd[0], ref bTagResponse[0]);
                if (iResult == 0)
                {
                    // Cutting at the first NUL keeps only the reply text, because the zeroed
                    // buffer ends it there.
                    sReturn = Encoding.UTF8.GetString(bTagResponse).Split('\0')[0];
                    break;
                }
            }

			if (iResult == 0)
			{
				// The reply is read as hex pairs: status at 0, length at 2, flags at 4 and the
				// next pair at 6. The length must be 1 to 49, and the pair right after the counted
				// data, at offset 2 + length*2, must be 0. For example, a length of 0x0F puts that
				// pair at offset 32.
				if (Convert.ToInt16(sReturn.Substring(0, 2), 16) == 0x80)
				{
					int iDataLen = Convert.ToInt16(sReturn.Substring(2, 2), 16);
					if ((iDataLen < 50) && (iDataLen > 0))
					{
						int iPos = 2 + (iDataLen * 2);
						short Root = Convert.ToInt16(sReturn.Substring(iPos, 2), 16);
						if (Root < 1)
						{
							short Flags = Convert.ToInt16(sReturn.Substring(4, 2), 16);
							short IcMan = Convert.ToInt16(sReturn.Substring(6, 2), 16);

							if (Flags == 0x00)
							{
								if ((IcMan == 0xff) || (IcMan == 0x00)) // 0xff and 0x00 are allowed but 0x00 is not recommanded as IcMan is defined in ISO15693-3 
								{										// being the Manufacture's Resgistration Code ISO7816-6 so code 00 is not acceptable. Microchip
																		// always send 0xFF

									Byte[] uidBytes = new Byte[iDataLen];
									for (int i = 0; i < iDataLen; i++)
									{
										int j = 4 + (i * 2);
										uidBytes[i] = (Byte)Convert.ToInt16(sReturn.Substring(j, 2), 16);
									}
									iPos = 2 + ((iDataLen - 2) * 2);

									short iErrorCode = Convert.ToInt16(sReturn.Substring(iPos, 2), 16);
									short iCheckCode = Convert.ToInt16(sReturn.Substring(iPos + 2, 2), 16);

									// The eight pairs from offset 8 to offset 22 are written in
									// reverse order, so the UID reads most significant byte first.
									sUID = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}", sReturn.Substring(22, 2), sReturn.Substring(20, 2), sReturn.Substring(18, 2), sReturn.Substring(16, 2), sReturn.Substring(14, 2), sReturn.Substring(12, 2), sReturn.Substring(10, 2), sReturn.Substring(8, 2));
								}
							}
						}
					}
				}
			}
			return sUID;
		}
		#endregion

		#region  NFC_NFC_GetSystemInfo...
		/// <summary>
		/// Resets the static memory size and IC reference, sends a system-info command and decodes
		/// the reply by its length field. A length of 0x12 gives all fields with a one-byte memory
		/// size. A length of 0x10 yields only the IC reference at offset 18, which selects a second
		/// command whose reply must report length 0x13 or 0x17.
		/// </summary>
		public static bool NFC_GetSystemInfo(ref SystemInfo SysInfo)
		{
			SysInfo.blInfoOK = false;
            usMemSize = 0;
            bIcRef = 0;

			byte[] sCommand = new Byte[4];
			sCommand[0] = 0x30;
			sCommand[1] = 0x32;
			sCommand[2] = 0x32;
			sCommand[3] = 0x42;

			ClearBuffer();
			if (CR95HFDll_SendReceive(ref sCommand[0], ref bTagResponse[0]) == 0)
			{
				string sResponse = Encoding.UTF8.GetString(bTagResponse);
				if (Convert.ToInt16(sResponse.Substring(0, 2), 16) == 0x80)
				{
					int iDataLen = Convert.ToInt16(sResponse.Substring(2, 2), 16);
					if (iDataLen == 0x12)
					{
						SysInfo.sUid = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}", sResponse.Substring(22, 2), sResponse.Substring(20, 2), sResponse.Substring(18, 2), sResponse.Substring(16, 2), sResponse.Substring(14, 2), sResponse.Substring(12, 2), sResponse.Substring(10, 2), sResponse.Substring(8, 2));
						sMfgCode = sResponse.Substring(20, 2);
						SysInfo.bDSFID = (byte)Convert.ToInt16(sResponse.Substring(24, 2), 16);
						SysInfo.bAFI = (byte)Convert.ToInt16(sResponse.Substring(26, 2), 16);
						// Only one pair is read on this path, so the memory size stays at or below
						// 255.
						SysInfo.usMemSize = (byte)Convert.ToInt16(sResponse.Substring(28, 2), 16);
						SysInfo.bBlockSize = (byte)Convert.ToInt16(sResponse.Substring(30, 2), 16);
						SysInfo.bIC = (byte)Convert.ToInt16(sResponse.Substring(32, 2), 16);
						SysInfo.blInfoOK = true;
					}
					if (iDataLen == 0x10)
					{
						SysInfo.sUid = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}", sResponse.Substring(22, 2), sResponse.Substring(20, 2), sResponse.Substring(18, 2), sResponse.Substring(16, 2), sResponse.Substring(14, 2), sResponse.Substring(12, 2), sResponse.Substring(10, 2), sResponse.Substring(8, 2));
						SysInfo.bIC = (byte)Convert.ToInt16(sResponse.Substring(18, 2), 16);

						// ST25DV parts get a new six-character command, while other tags reuse the
						// four-byte array with a different prefix.
						if (Array.IndexOf(bIC_REF_ST25DV, SysInfo.bIC) != -1)
						{
							sCommand = new Byte[6];
							sCommand[0] = 0x30;
							sCommand[1] = 0x32;
							sCommand[2] = 0x33;
							sCommand[3] = 0x42;
							sCommand[4] = 0x33;
							sCommand[5] = 0x46;
						}
						else {
							sCommand[0] = 0x30;
							sCommand[1] = 0x41;
							sCommand[2] = 0x32;
							sCommand[3] = 0x42;
						}

						ClearBuffer();
						if (CR95HFDll_SendReceive(ref sCommand[0], ref bTagResponse[0]) == 0)
						{
							sResponse = Encoding.UTF8.GetString(bTagResponse);
							int iDataLength = Convert.ToInt16(sResponse.Substring(2, 2), 16);
							if ((iDataLength == 0x13) || (iDataLength == 0x17))
							{
								SysInfo.sUid = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}", sResponse.Substring(22, 2), sResponse.Substring(20, 2), sResponse.Substring(18, 2), sResponse.Substring(16, 2), sResponse.Substring(14, 2), sResponse.Substring(12, 2), sResponse.Substring(10, 2), sResponse.Substring(8, 2));
								sMfgCode = sResponse.Substring(20, 2);
								SysInfo.bDSFID = (byte)Convert.ToInt16(sResponse.Substring(24, 2), 16);
								SysInfo.bAFI = (byte)Convert.ToInt16(sResponse.Substring(26, 2), 16);
								// The memory size is little-endian over two pairs: "FF" then "07"
								// gives 0xFF + 0x07*256 = 2047, which makes the block methods use
								// two-byte addresses.
								SysInfo.usMemSize = (ushort)((byte)Convert.ToInt16(sResponse.Substring(28, 2), 16) + ((byte)Convert.ToInt16(sResponse.Substring(30, 2), 16) * 256));
								SysInfo.bBlockSize = (byte)Convert.ToInt16(sResponse.Substring(32, 2), 16);
								SysInfo.bIC = (byte)Convert.ToInt16(sResponse.Substring(34, 2), 16);
								SysInfo.blInfoOK = true;
							}
						}
					}
				}
			}
            // These values are copied back whatever the outcome, so the block methods follow
            // whatever this call left in SysInfo.
            usMemSize = SysInfo.usMemSize;
            bIcRef = SysInfo.bIC;
            return SysInfo.blInfoOK;
		}
		#endregion

		#endregion
	}
}
