/*
 * Result codes for NFC operations; Ok is 0 and therefore the default value.
 */
namespace ReaderCommunication.ReaderInterop;

public enum NfcResult
{
	Ok, CommunicationError, ProtocolError, SecurityError, DataError, ConnectionError, FirmwareMismatch, Unknown
}
