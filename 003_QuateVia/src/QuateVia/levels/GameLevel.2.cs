namespace QuateVia.levels
{
    public enum ItemSetType
    {
        itemSet,
        groupedSet,
        contentSet,
    }

    public enum LevelIntention
    {
        LEVEL,
        ASSESSMENT_LEVEL,
        DEMO,
    }
}
