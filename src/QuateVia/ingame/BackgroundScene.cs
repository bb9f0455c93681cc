/*
 * Bit flags, one per scene, so several backgrounds fit in one value; for example Farm | Park is 3.
 */
using System;

namespace QuateVia.ingame
{
    [Flags]
    public enum BackgroundScene
    {
        None = 0,
        Farm = 1 << 0,
        Park = 1 << 1,
        Boat = 1 << 2,
        FarmNight = 1 << 3,
        ParkNight = 1 << 4,
        Mountains = 1 << 5,
    }
}
