/*
 * Declares the native entry points of NfcUtility.dll. Each takes no arguments and returns a string
 * through a BSTR.
 */
using System.Runtime.InteropServices;

namespace ReaderCommunication
{
    public static class NfcUtilityImport
    {
        /// <summary>
        /// Every DllImport below uses this constant, so changing it rebinds all five functions.
        /// </summary>
        internal const string IMPORT_PWD_LIBRARY = "NfcUtility.dll";

        /// <summary>
        /// The marshaller converts the BSTR return to a managed string and frees it. A missing
        /// library or export surfaces on the first call as DllNotFoundException or
        /// EntryPointNotFoundException.
        /// </summary>
        [DllImport(IMPORT_PWD_LIBRARY, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "CORRECT_KEY_4_BYTE")]
        [return: MarshalAs(UnmanagedType.BStr)]
        internal static extern string CorrectKey4Byte();
        [DllImport(IMPORT_PWD_LIBRARY, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "CORRECT_KEY_4_BYTE_Default")]
        [return: MarshalAs(UnmanagedType.BStr)]
        internal static extern string CorrectKey4ByteDefault();
        [DllImport(IMPORT_PWD_LIBRARY, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "CORRECT_KEY_4_BYTE_ODM2_PWM")]
        [return: MarshalAs(UnmanagedType.BStr)]
        internal static extern string CorrectKey4ByteOdm2Pwm();
        [DllImport(IMPORT_PWD_LIBRARY, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "CORRECT_KEY_8_BYTE_ODM0")]
        [return: MarshalAs(UnmanagedType.BStr)]
        internal static extern string CorrectKey8ByteOdm0();
        [DllImport(IMPORT_PWD_LIBRARY, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "CORRECT_KEY_8_BYTE_ODM_Default")]
        [return: MarshalAs(UnmanagedType.BStr)]
        internal static extern string CorrectKey8ByteOdmDefault();
    }
}
