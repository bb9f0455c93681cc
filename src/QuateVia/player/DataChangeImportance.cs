/*
 * Critical and Important share the value 0 and are interchangeable; Normal follows with 1.
 */
namespace QuateVia.player
{
    public enum DataChangeImportance
    {
        Critical,
        Important = Critical,
        Normal,
        DoesNotTriggerSaveToServer,
    }
}
