using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.avatar;

namespace QuateVia.game
{
    /**
     * Holds information about a single color card, its id,
     * clothing/hair and the color value
     */
    public struct ColorCardInfo
    {
        public static ColorCardInfo defaultCard;

        public int prefabID;
        public uint colorARGB; // ARGB value!!
        public ColorUnlockType colorType;
        public int price; // If the color card is motive for collection, this is its price
        public bool rewardColor; // Is this color a reward color?

        public override string ToString()
        {
            // Writes the fields in the order ParseInfo reads them. The type is written as its
            // number and the color as uppercase hex without leading zeros, e.g. 0x00FF0000 gives
            // "FF0000".
            return string.Format("{0}|{1}|{2}|{3}|{4}", prefabID, (int)colorType, colorARGB.ToString("X"), price, rewardColor ? "1" : "0");
        }
    }

    /**
     * Comparer for color values. Used to sort the list of
     * colors in an easily to look at order.
     */
    public class ColorCardInfoComparer : IComparer<ColorCardInfo>
    {

        /**
         * Compare method to compare color values based on RGB wheel.
         */
        public int Compare(ColorCardInfo c1, ColorCardInfo c2)
        {
            // The converted colors are compared, not the raw ARGB numbers.
            return QuateVia.avatar.CustomColorComparer.CompareMethod(c1.colorARGB.ARGBUIntToColor(), c2.colorARGB.ARGBUIntToColor());
        }
    }
}
