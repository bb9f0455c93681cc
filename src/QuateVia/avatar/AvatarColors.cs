using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.avatar
{
    /// <summary>
    ///  Intermediate comparer object as we need to pass it the ColorUnlock (see: GetColors)
    /// </summary>
    class CustomColorUnlockComparer : IComparer<ColorUnlock>
    {
        /// <summary>
        /// Orders unlocks by their color alone, the same way as CustomColorComparer.
        /// </summary>
        public int Compare(ColorUnlock u1, ColorUnlock u2)
        {
            return CustomColorComparer.CompareMethod(u1.color, u2.color);    
        }
    }

    public class CustomColorComparer : IComparer<Color>
    {
        /// <summary>
        /// Returns 1, if x > y, -1 if x < y, 0 if equal. Sorts by:
        /// 1. Hue
        /// 2. Luminance
        /// 3. Saturation
        /// </summary>
        public int Compare(Color x, Color y)
        {
            return CompareMethod(x,y);
        }

        /// <summary>
        /// Greys (saturation 0 or less) come first, lighter before darker. The rest are ordered by
        /// hue ascending, then lighter first, then more saturated first.
        /// </summary>
        public static int CompareMethod(Color x, Color y)
        {
            float xh, xs, xl;
            x.ToHSL(out xh, out xs, out xl);

            float yh, ys, yl;
            y.ToHSL(out yh, out ys, out yl);

            // if both colors are achromatic (grey), compare luminance
            if (xs <= 0 && ys <= 0)
            {
                return yl.CompareTo(xl);
            } // put achromatics first
            else if (xs <= 0 && ys > 0)
            {
                return -1;
            } // put achromatics first
            else if (ys <= 0 && xs > 0)
            {
                return 1;
            }

            // Start comparison by hue
            float o = xh - yh;
            // Hues closer than about 0.03 (squared 0.001) count as equal.
            if (o*o > 0.001f)
            {
                return xh.CompareTo(yh);
            }

            // Hue the same, so compare by luminosity
            o = xl - yl;
            // Luminances closer than about 0.003 (squared 0.00001) count as equal.
            if (o*o > 0.00001f)
            {
                return yl.CompareTo(xl);
            }

            // Last check, if others are equal than compare by saturation
            return ys.CompareTo(xs);
        }
    }

    /// <summary>
    /// Wrapper for easy saving/loading of unlocks via PlayerProgress.
    /// </summary>
    [Serializable]
    public struct ColorUnlock : IEquatable<ColorUnlock>
    {
        public int prefabID;
        public Color color;

        /// <summary>
        /// Equality and hash use only prefabID. Two unlocks with the same ID but different colors
        /// are equal.
        /// </summary>
        public bool Equals(ColorUnlock other)
        {
            return other.prefabID == prefabID;
        }

        public override int GetHashCode()
        {
            return prefabID.GetHashCode();
        }
    }

    public class AvatarColors
    {
        private PlayerProgress playerProgress;
        
        private List<int> unlockedHairColors = new List<int>();
        private List<int> unlockedClothesColors = new List<int>();

        private CustomColorUnlockComparer customColorComparer = new CustomColorUnlockComparer();

        #region DefaultColors
        /// <summary>
        /// Default IDs are always in the unlock lists but are not saved to progress. They count as
        /// unlocked, so the Unlock methods refuse them.
        /// </summary>
        public static readonly int[] DEFAULT_HAIR_COLOR_IDS = {-1502751873, 416910926, 386249759};
        public static readonly int[] DEFAULT_CLOTHES_COLOR_IDS = {-1140426064, -1449440961, 574837557};
        #endregion


        public AvatarColors(PlayerProgress playerProgress)
        {
            this.playerProgress = playerProgress;

            foreach (int prefabID in DEFAULT_HAIR_COLOR_IDS)
            {
                unlockedHairColors.Add(prefabID);
            }

            foreach (var defaultColorId in DEFAULT_CLOTHES_COLOR_IDS)
            {
                unlockedClothesColors.Add(defaultColorId);
            }

            LoadUnlockedColors(unlockedHairColors, ProgressID.unlockedHairColors);
            LoadUnlockedColors(unlockedClothesColors, ProgressID.unlockedClothesColors);
        }

        #region Loading and saving unlockables

        public int UnlockedColorsCount
        {
            get { return unlockedClothesColors.Count + unlockedHairColors.Count; }
        }

        /// <summary>
        /// Number of unlocked colors that are NOT part of the default set of colors (hair or clothes)
        /// </summary>
        public int UnlockedNonDefaultColorsCount
        {
            get
            {
                // Example: 3 hair and 3 clothes defaults with 8 unlocks in total gives 2.
                return Mathf.Max(
                    0,
                    UnlockedColorsCount - DEFAULT_HAIR_COLOR_IDS.Length - DEFAULT_CLOTHES_COLOR_IDS.Length);
            }
        }

        /// <summary>
        /// Appends the unlocked colors list with the saved ones from our current player progress,
        /// and deletes invalid prefab IDs.
        /// </summary>
        private void LoadUnlockedColors(List<int> unlocks, ProgressID progressID)
        {
            List<int> unlockedColors = playerProgress.GetSetting(progressID, default(List<int>));
            bool erroneousColors = false;
            List<int> erroneousColorIDs = null; // lazy load

            if (unlockedColors != null)
            {
                // Walks backwards, so valid IDs are appended in reverse of their saved order.
                // GetColors sorts them anyway.
                for (int i = unlockedColors.Count - 1; i >= 0; i--)
                {
                    int colorID = unlockedColors[i];

                    // IDs missing from ColorsMap are not loaded. They are also removed from the
                    // saved setting below, so the error is logged only once.
                    if (ColorsMap.Instance.ColorExists(colorID))
                    {
                        unlocks.Add(colorID);
                    }
                    else
                    {
                        // Invalid color ID, mark for later removal
                        Debug.LogError("Could not find color by ID " + colorID);
                        erroneousColors = true;

                        //lazy load
                        if (erroneousColorIDs == null)
                        {
                            erroneousColorIDs = new List<int>();
                        }
                        erroneousColorIDs.Add(colorID);
                    }
                }

                // Deal with erroneous colors that might have been added due a mistake.
                if (erroneousColors)
                {
                    Debug.LogWarning("Updated " + progressID + " due to erroneous IDs");
                    // Every bad occurrence was collected, so removing the first match once per
                    // entry drops all of them, duplicates included.
                    var updatedIds = new List<int>(unlockedColors);
                    for (int i = 0; i < erroneousColorIDs.Count; i++)
                    {
                        updatedIds.Remove(erroneousColorIDs[i]);
                    }
                    
                    playerProgress.SetSetting(progressID, updatedIds, DataChangeImportance.Normal);
                    erroneousColors = false;
                }

            }
        }

        public List<int> GetUnlockedColorIDs()
        {
            // Returns a new list with hair IDs first, then clothes IDs.
            List<int> colorIDs = new List<int>(unlockedHairColors.Count + unlockedClothesColors.Count);

            colorIDs.AddRange(unlockedHairColors);
            colorIDs.AddRange(unlockedClothesColors);

            return colorIDs;
        }
        #endregion

        #region GetSet and checking

        /// <summary>
        /// Unlocks a single hair color given the prefab ID of the color
        /// </summary>
        public void UnlockHairColor(int prefabID)
        {
            // Defaults and repeats only log a warning. Progress is not touched.
            if (IsHairColorUnlocked(prefabID))
            {
                Debug.LogWarning("Hair color ID " + prefabID + " already unlocked");
                return;
            }

            unlockedHairColors.Add(prefabID);
            // The first unlock also sets the FirstColorUnlock tutorial key. The ID is then saved
            // to the progress list.
            playerProgress.AddToList(ProgressID.playerTutorial, TutorialKey.FirstColorUnlock, true);
            playerProgress.AddToList(ProgressID.unlockedHairColors, prefabID);

            Debug.Log("Unlocked hair color ID " + prefabID);
        }

        /// <summary>
        /// Unlocks a single clothes color given the prefab ID of the color
        /// </summary>
        public void UnlockClothesColor(int prefabID)
        {
            if (IsClothesColorUnlocked(prefabID))
            {
                Debug.LogWarning("Clothes color  ID" + prefabID + " already unlocked");
                return;
            }

            unlockedClothesColors.Add(prefabID);
            playerProgress.AddToList(ProgressID.playerTutorial, TutorialKey.FirstColorUnlock, true);
            playerProgress.AddToList(ProgressID.unlockedClothesColors, prefabID);

            Debug.Log("Unlocked clothes color ID " + prefabID);
        }

        /// <summary>
        /// Is a hair color unlocked?
        /// </summary>
        public bool IsHairColorUnlocked(int prefabID)
        {
            return unlockedHairColors.Contains(prefabID);
        }

        /// <summary>
        /// Is a clothes color unlocked?
        /// </summary>
        public bool IsClothesColorUnlocked(int prefabID)
        {
            return unlockedClothesColors.Contains(prefabID);
        }

      
        /// <summary>
        /// Shortcut to getting color (as the color can be defaulted to)
        /// </summary>
        public static Color GetColor(int prefabID, int defaultPrefabID = 0)
        {
            // Unknown IDs fall back to defaultPrefabID, which is 0 unless given. The fallback ID
            // itself is not checked.
            if (ColorsMap.Instance.ColorExists(prefabID))
            {
                return ColorsMap.Instance.GetColor(prefabID);
            }
            else
            {
                return ColorsMap.Instance.GetColor(defaultPrefabID);
            }
        }
        #endregion

        #region Getting unlocked colors lists
        public List<ColorUnlock> GetHairColors()
        {
            return GetColors(unlockedHairColors);
        }

        public List<ColorUnlock> GetClothesColors()
        {
            return GetColors(unlockedClothesColors);
        }

        private List<ColorUnlock> GetColors(List<int> colorsPrefabIDList)
        {
            List<ColorUnlock> colors = new List<ColorUnlock>(colorsPrefabIDList.Count);

            for (int i = 0; i < colorsPrefabIDList.Count; i++)
            {
                // An ID that throws is logged and skipped, so the result may be shorter than the
                // ID list.
                try
                {
                    ColorUnlock unlocked = new ColorUnlock();
                    int prefabID = colorsPrefabIDList[i];

                    unlocked.prefabID = prefabID;
                    unlocked.color = GetColor(prefabID);

                    colors.Add(unlocked);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            // Sort the colors from the color map so they are closer to each other
            colors.Sort(customColorComparer);

            return colors;
        }
        #endregion

        /// <summary>
        /// Shortcut to getting ColorUnlock structure in one take (as the color can be defaulted to).
        /// </summary>
        internal static ColorUnlock GetColorUnlock(int prefabID, int defaultPrefabID = 0)
        {
            return new ColorUnlock()
            {
                prefabID = prefabID,
                color = GetColor(prefabID, defaultPrefabID)
            };
        }

        /// <summary>
        /// Shortcut to finding out if we are dealing with a default color
        /// </summary>
        internal static bool IsDefaultColor(int colorID)
        {
            // True when the ID is in either the hair or the clothes defaults.
            foreach (int color in DEFAULT_HAIR_COLOR_IDS)
            {
                if(color == colorID)
                {
                    return true;
                }
            }
            foreach (int color in DEFAULT_CLOTHES_COLOR_IDS)
            {
                if (color == colorID)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
