namespace QuateVia.player
{
    public enum DataChangeImportance
    {
        Critical,
        Normal,
        DoesNotTriggerSaveToServer,
    }
}
