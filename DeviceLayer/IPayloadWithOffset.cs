/*
 * Pairs a data byte array with an int memoryBankParameterOffset.
 */
namespace DeviceLayer
{
    public interface IPayloadWithOffset
    {
        int memoryBankParameterOffset { get; set; }
        byte[] data { get; set; }
    }
}
