/*
 * Passes a click to the level cheat handling of the level selector module that is found.
 */
using QuateVia;
using QuateVia.levelselector;
using UnityEngine;

public class LevelListToggle : MonoBehaviour {
    public void OnClick()
    {
        GameModule.FindModule<BaseLevelSelector>().ProcessLevelCheat();
    }
}
