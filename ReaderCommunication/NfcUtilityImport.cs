namespace ReaderCommunication
{
    public static class NfcUtilityImport
    {
        internal const string IMPORT_PWD_LIBRARY = "NfcUtility.dll";

        [System.Runtime.InteropServices.DllImport("NfcUtility.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "CORRECT_KEY_4_BYTE")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        internal static extern string CorrectKey4Byte();
        [System.Runtime.InteropServices.DllImport("NfcUtility.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "CORRECT_KEY_4_BYTE_Default")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        internal static extern string CorrectKey4ByteDefault();
        [System.Runtime.InteropServices.DllImport("NfcUtility.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "CORRECT_KEY_4_BYTE_ODM2_PWM")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        internal static extern string CorrectKey4ByteOdm2Pwm();
        [System.Runtime.InteropServices.DllImport("NfcUtility.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "CORRECT_KEY_8_BYTE_ODM0")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        internal static extern string CorrectKey8ByteOdm0();
        [System.Runtime.InteropServices.DllImport("NfcUtility.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "CORRECT_KEY_8_BYTE_ODM_Default")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        internal static extern string CorrectKey8ByteOdmDefault();
    }
}
