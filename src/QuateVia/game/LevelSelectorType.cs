/*
 * Lists the ways a level selector can be presented: list, map, stars, choice or desk.
 */
namespace QuateVia.game
{
    public enum LevelSelectorType
    {
        LIST,
        MAP,
        STARS,
        CHOICE,
        DESK
    }
}
