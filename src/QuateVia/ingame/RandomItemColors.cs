/*
 * Static helpers that return one color picked at random from one of two fixed palettes;
 * RandomMeshColor uses the second.
 */
using UnityEngine;

namespace QuateVia.ingame
{
    public class RandomItemColors
    {
        private static Color[] colors = new Color[] { Color.blue, Color.cyan, Color.magenta, Color.yellow };
        private static Color[] niceColors = new Color[] {new Color(1f, 0.9647059f, 0.3882353f), new Color(1f, 0.7490196f, 0.42352942f), new Color(0.3882353f, 1f, 0.69803923f),
            new Color(0.54901963f, 0.98039216f, 0.9529412f), new Color(0.3882353f, 0.7607843f, 1f), new Color(0.74509805f, 0.5647059f, 1f), new Color(1f, 0.6f, 0.6156863f)};
        //yellow, peach, mint, babyblue, skyblue, lavender, rose

        internal static Color GetRandomColor()
        {
            // The integer overload of Random.Range excludes its upper bound, so every index from 0
            // to Length - 1 can be picked and none past the end.
            return colors[Random.Range(0, colors.Length)];
        }

        internal static Color GetNiceRandomColor()
        {
            return niceColors[Random.Range(0, niceColors.Length)];
        }
    }
}
