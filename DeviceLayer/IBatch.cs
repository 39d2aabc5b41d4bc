/*
 * Declares an integer address paired with a string payload, both settable.
 */
namespace DeviceLayer
{
    public interface IBatch
    {
        int batchItemAddress { get; set; }

        string batchItemPayload { get; set; }        

    }
}
