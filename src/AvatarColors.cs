/*
 * Tracks which hair and clothes color IDs the player has unlocked and stores them in
 * PlayerProgress. The constructor first adds three default IDs to each list, then appends the
 * saved IDs that ColorsMap still knows. Saved IDs that ColorsMap does not know are removed and the
 * cleaned list is written back. Unlocking adds the ID to the in-memory list and to the stored
 * list. GetHairColors and GetClothesColors turn the IDs into ColorUnlock entries sorted by the HSL
 * comparer.
 */
using System.Collections.Generic;
using QuateVia.player;
using System;
using UnityEngine;
using QuateVia.game;

internal class CustomColorUnlockComparer : IComparer<ColorUnlock>
{
    public int Compare(ColorUnlock u1, ColorUnlock u2)
    {
        // Sorts unlocks only by their color; prefabID plays no part.
        return CustomColorComparer.CompareMethod(u1.color, u2.color);
    }
}

public class CustomColorComparer : IComparer<Color>
{
    public int Compare(Color x, Color y)
    {
        return CompareMethod(x, y);
    }

    /// <summary>
    /// Sort order: grays (zero saturation) come before colors, and grays are sorted brightest
    /// first. Colors are sorted by hue, then by lightness with the brightest first, then by
    /// saturation with the most saturated first.
    /// </summary>
    public static int CompareMethod(Color x, Color y)
	{
		float h1, s1, l1;
		float h2, s2, l2;
		
		x.ToHSL(out h1, out s1, out l1);
		y.ToHSL(out h2, out s2, out l2);
		
		if (s1 <= 0 && s2 <= 0) //both are gray/white/etc. color - compare just by lightness
		{
            return l2.CompareTo(l1); //brightest first
		}
		else if (s1 <= 0 && s2 > 0) //if any one is gray then place the gray first
		{
			return -1;
		}
		else if (s2 <= 0 && s1 > 0)
		{
			return 1;
		}
		else // both are colors so compare by hue
		{
			float delta = h1 - h2;
			// The hue counts as different only when the squared difference is above 0.001, that is
			// a gap of about 0.032. Example: hues 0.50 and 0.52 fall through to the lightness
			// check.
			if ((delta ) * ( delta ) > 0.001f)
			{
				return h1.CompareTo(h2);
			}

			delta = l1 - l2;
			// Lightness counts as different when the gap is above about 0.0032; closer values fall
			// back to saturation.
			if ((delta ) * ( delta ) > 0.00001f)
			{
                return l2.CompareTo(l1);   //brightest first
			}
            
			//default saturation comparisson
			return s2.CompareTo(s1); //most saturated first
		}
	}
}

public class AvatarColors
{
    /// <summary>
    /// These IDs are always unlocked. The constructor adds them before any saved IDs.
    /// </summary>
    public readonly static int[] DEFAULT_HAIR_COLOR_IDS = new int[] { -1502751873, 416910926, 386249759 };
    public readonly static int[] DEFAULT_CLOTHES_COLOR_IDS = new int[] { -1140426064, -1449440961, 574837557 };

    private PlayerProgress playerProgress;

    private List<int> unlockedHairColors = new List<int>();
    private List<int> unlockedClothesColors = new List<int>();

    private CustomColorUnlockComparer customColorComparer = new CustomColorUnlockComparer();

    public AvatarColors(PlayerProgress playerProgress)
    {
        this.playerProgress = playerProgress;

        foreach (int defaultHairID in DEFAULT_HAIR_COLOR_IDS)
        {
            unlockedHairColors.Add(defaultHairID);
        }
        foreach (int defaultClothID in DEFAULT_CLOTHES_COLOR_IDS)
        {
            unlockedClothesColors.Add(defaultClothID);
        }

        LoadUnlockedColors(unlockedHairColors, ProgressID.unlockedHairColors);
        LoadUnlockedColors(unlockedClothesColors, ProgressID.unlockedClothesColors);
    }

    public int UnlockedColorsCount
    {
        get { return unlockedClothesColors.Count + unlockedHairColors.Count; }
    }

    public int UnlockedNonDefaultColorsCount
    {
        // Example: with three defaults per list and 8 unlocked in total, this gives 8 - 3 - 3 = 2.
        // Mathf.Max keeps the result at 0 when fewer are unlocked.
        get { return Mathf.Max(0, UnlockedColorsCount - DEFAULT_CLOTHES_COLOR_IDS.Length - DEFAULT_CLOTHES_COLOR_IDS.Length); }
    }

    private void LoadUnlockedColors(List<int> unlocks, ProgressID progressID)
    {
        // A null default means that when nothing has been saved, nothing is added and nothing is
        // written back.
        List<int> unlocksFromFile = playerProgress.GetSetting<List<int>>(progressID, null);

        bool progressNeedsUpdating = false;

        if (unlocksFromFile != null)
        {
            // The loop runs backwards so that RemoveAt(i) does not shift entries not yet visited.
            // Saved IDs are therefore appended in reverse order.
            for (int i = unlocksFromFile.Count - 1; i >= 0; i--)
            {
                int prefabID = unlocksFromFile[i];

                if (ColorsMap.Instance.ColorExists(prefabID))
                {
                    unlocks.Add(prefabID);
                }
                else
                {
                    Debug.LogError("Could not find color by ID " + prefabID);
                    progressNeedsUpdating = true;
                    unlocksFromFile.RemoveAt(i);
                }
            }

            if (progressNeedsUpdating)
            {
                Debug.LogWarning("Updated " + progressID + " due to erroneous IDs");
                // Writes back the list with the unknown IDs removed, so the error is logged only
                // once rather than on every load.
                playerProgress.SetSetting<List<int>>(progressID, unlocksFromFile, DataChangeImportance.Normal);
                progressNeedsUpdating = false;
            }
        }
    }

    public List<int> GetUnlockedColorIDs()
    {
        var unlockedColors = new List<int>(unlockedHairColors.Count + unlockedClothesColors.Count);

        unlockedColors.AddRange(unlockedHairColors);
        unlockedColors.AddRange(unlockedClothesColors);

        return unlockedColors;
    }

    public void UnlockHairColor(int prefabID)
    {
        // The duplicate check looks only at the in-memory list, which also holds the defaults, so
        // a default ID is never stored again.
        if (IsHairColorUnlocked(prefabID))
        {
            Debug.LogWarning("Hair color ID " + prefabID + " already unlocked");
            return;
        }

        unlockedHairColors.Add(prefabID);

        List<int> unlocks = new List<int>();
        // An empty list is passed as the default, so the first unlock creates the stored list.
        unlocks = playerProgress.GetSetting<List<int>>(ProgressID.unlockedHairColors, unlocks);

        unlocks.Add(prefabID);
        playerProgress.SetSetting<List<int>>(ProgressID.unlockedHairColors, unlocks, DataChangeImportance.Normal);

        Debug.Log("Unlocked hair color ID " + prefabID);
    }

    public void UnlockClothesColor(int prefabID)
    {
        if (IsClothesColorUnlocked(prefabID))
        {
            Debug.LogWarning("Clothes color  ID" + prefabID + " already unlocked");
            return;
        }

        unlockedClothesColors.Add(prefabID);

        List<int> unlocks = new List<int>();
        unlocks = playerProgress.GetSetting<List<int>>(ProgressID.unlockedClothesColors, unlocks);

        unlocks.Add(prefabID);
        playerProgress.SetSetting<List<int>>(ProgressID.unlockedClothesColors, unlocks, DataChangeImportance.Normal);

        Debug.Log("Unlocked clothes color ID " + prefabID);
    }

    public bool IsHairColorUnlocked(int prefabID)
    {
        return unlockedHairColors.Contains(prefabID);
    }

    public bool IsClothesColorUnlocked(int prefabID)
    {
        return unlockedClothesColors.Contains(prefabID);
    }

    public static Color GetColor(int prefabID, int defaultPrefabID = 0)
    {
        if (ColorsMap.Instance.ColorExists(prefabID))
        {
            return ColorsMap.Instance.GetColor(prefabID);
        }

        // When the ID is unknown, the color of defaultPrefabID is returned instead.
        return ColorsMap.Instance.GetColor(defaultPrefabID);
    }
    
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

        for (int colorIndex = 0; colorIndex < colorsPrefabIDList.Count; ++colorIndex)
        {
            // An ID whose lookup throws is logged and skipped, so the result can be shorter than
            // the ID list.
            try
            {
                ColorUnlock unlock = new ColorUnlock();
                int prefabID = colorsPrefabIDList[colorIndex];
                unlock.prefabID = prefabID;
                unlock.color = GetColor(prefabID);
                
                colors.Add(unlock);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // The list is sorted after it is built, so the order of stored IDs does not matter to
        // callers.
        colors.Sort(customColorComparer);

        return colors;
    }

    internal static ColorUnlock GetColorUnlock(int prefabID, int defaultPrefabID = 0)
    {
        return new ColorUnlock() { prefabID = prefabID, color = GetColor(prefabID, defaultPrefabID) };
    }

    internal static bool IsDefaultColor(int colorID)
    {
        // Checks both default arrays in turn; any match in either one counts.
        foreach(int defaultHairID in DEFAULT_HAIR_COLOR_IDS)
        {
            if (defaultHairID == colorID) return true;
        }

        foreach(int defaultClothID in DEFAULT_CLOTHES_COLOR_IDS)
        {
            if (defaultClothID == colorID) return true;
        }

        return false;
    }
}
