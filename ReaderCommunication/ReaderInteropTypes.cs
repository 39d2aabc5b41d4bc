/// <summary>
/// Interop value types for reader access: a pointer-and-count reader list, state entries with an
/// untyped payload, several option and command enums, and a block range.
/// </summary>
internal struct ReaderCollection
{
    public System.IntPtr NfcReaders;
    public int NumberOfReaders;
}

internal enum ReaderState
{
    Empty = 0,
    Present = 1,
    Inserted = 2,
    Removed = 3
}


internal struct StateEntry
{
    public ReaderState State;

    public object Payload;
}


internal enum AccessMode
{
    Read = 1,
    /// <summary>
    /// With no explicit value, Write follows Read and takes the value 2.
    /// </summary>
    Write
}

[System.Flags]
internal enum CardOptions
{
    /// <summary>
    /// ModeMask (7) covers the low three bits, where values 1 to 6 sit, and the flags from 16
    /// upward lie above it; Direct | Verbose is 19, and 19 &amp; 7 gives back 3.
    /// </summary>
    ModeMask = 7,
    None = 0,
    Shared = 1,
    Exclusive = 2,
    Direct = 3,
    Raw = 4,
    Extended = 5,
    Legacy = 6,
    Verbose = 16,
    Timeout = 32,
    Retry = 64,
    Strict = 128
}

internal enum NfcCommand : byte
{
    Reset = 0,
    Select = 1,
    Read = 2,
    Write = 3,
    Verify = 4,
    Lock = 5,
    Unlock = 6,
    Erase = 7,
    Format = 8,
    Status = 9,
    Authenticate = 10,
    Transfer = 11,
    Cancel = 12,
    Abort = 13,
    Sync = 14,
    Ping = 15,
    Version = 16
}

internal enum ConnectionMode
{
    Unspecified = 0,
    Shared = 1,
    Exclusive = 2,
    Direct = 4
}

internal enum ProtocolKind
{
    Unset = 0,
    Raw = 1,
    T0 = 2,
    T1 = 3,
    Auto = 4
}

internal struct BlockRange
{
    public int Start;
    public int Length;
}
