/*
 * Key choices whose values 0 to 4 follow declaration order, so reordering them renumbers them.
 */
namespace ReaderCommunication.ReaderInterop;
public enum NfcKeyByte
{
    CORRECT_KEY_8_BYTE_Default,
    CORRECT_KEY_8_BYTE,
    CORRECT_KEY_4_BYTE_PWM,
    CORRECT_KEY_4_BYTE_Default,
    CORRECT_KEY_4_BYTE
}
