/*
 * Sort orders for item and stream statistics. In both enums, every sort key is followed directly
 * by its Reversed counterpart.
 */
namespace QuateVia.statistics
{
    public enum ItemStatsSorting
    {
        name,
        nameReversed,
        percentage,
        percentageReversed,
        times,
        timesReversed
    }

    public enum StreamStatsSorting
    {
        index,
        indexReversed,
        time,
        timeReversed,

        percentage,
        percentageReversed,
        timesPlayed,
        timesPlayedReversed
    }
}
