namespace Common
{
    /// <summary>
    /// Describes a peripheral and the reader type used to reach it.
    /// </summary>
    public interface IPeripheralProperty
    {
        string peripheralType { get; set; }
        string peripheralId { get; set; }
        string peripheralInterface { get; set; }
        bool isSupported { get; set; }
        string readerType { get; set; }
    }
}
