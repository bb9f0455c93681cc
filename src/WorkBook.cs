/*
 * On click, starts the first of the single next level requested from the selector.
 */
using QuateVia.levelselector;
using UnityEngine;

public class WorkBook : MonoBehaviour
{
    public BaseLevelSelector levelSelector;

    private void OnClick()
    {
        levelSelector.StartLevel(levelSelector.FindNextPlayLevels(1)[0]);
    }
}
