/*
 * One batch write item: a block address and a payload string that DigitalTwin parses as hex.
 */
namespace DeviceLayer
{
    public class BatchProperties : IBatch
    {
        public int batchItemAddress { get; set; }
        public string batchItemPayload { get; set; }

    }
}
