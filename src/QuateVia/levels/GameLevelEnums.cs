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
        None, // no intention: GameLog.StartLevel leaves it out of the log; last, so the default stays LEVEL
    }
}
