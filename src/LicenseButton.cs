/*
 * Button handler that opens the license module through Game.Instance when clicked.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.UI;
using QuateVia.ui;
using QuateVia;
using QuateVia.ingame;

public class LicenseButton : MonoBehaviour {

    public void ButtonClicked() {
        Game.Instance.ActivateModule(SceneName.License);
    }

}
