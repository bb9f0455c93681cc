/*
 * Activates a license key with the license server and remembers the result in PlayerPrefs.
 * OKPressed starts the Activate coroutine, which posts the typed key and reads the XML reply. It
 * then either stores the license and moves on to player selection, or shows a warning and
 * re-enables the form. LicenseCodeSet reports whether a key has been stored, reading PlayerPrefs
 * once and caching the answer in static fields.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine.UI;
using QuateVia.ui;
using QuateVia;
using QuateVia.ingame;
using QuateVia.playerselector;

public class LicenseScreen : MonoBehaviour {

    /// <summary>
    /// Format of the stored expiry date string.
    /// </summary>
    public const string LICENSE_TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
    public InputField input;
    public Button okButton;
    private static bool licenseChecked;
    private static bool licenseValid = false;

    void Start () {
	
	}

    public void OKPressed() {
        StartCoroutine(Activate());
    }

    public IEnumerator Activate() {
        // The form stays locked while the request runs, so the key cannot be resent in the
        // meantime.
        input.interactable = false;
        okButton.interactable = false;
        WWWForm form = new WWWForm();
        var key = input.text;
        form.AddField("key", key);
        WWW www = new WWW(LaunchConfig.Instance.LicenseServerSettings.ServerURL + "/activate", form);
        yield return www;
        if (www.error != null) {
            GUIHandler.ShowMessageDialog("Lisenssi", "Yhteys palvelimeen ei toimi. Yritä myöhemmin uudestaan.", DialogType.Warning, null);
            Debug.Log(www.error);
        } else {
            string message = null;
            int result = 0;
            int licenseType = 0;
            DateTime validUntil = DateTime.Now;
            // Reads result, type and validUntil from inside each response element; if several are
            // present, the last values win. validUntil is milliseconds since the Unix epoch in
            // UTC, converted to local time.
            using (XmlReader reader = XmlReader.Create(new StringReader(www.text))) {
                while (reader.ReadToFollowing("response")) {
                    var sub = reader.ReadSubtree();
                    while (sub.Read()) {
                        if (sub.Name == "result") {
                            result = int.Parse(sub.ReadString().Trim());
                        } else if (sub.Name == "type") {
                            licenseType = int.Parse(sub.ReadString().Trim());
                        } else if (sub.Name == "validUntil") {
                            validUntil = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(long.Parse(sub.ReadString())).ToLocalTime();
                        }
                    }
                }
            }
            // Only result 3 stores the license. Its dialog callback starts player selection, and
            // the early exit leaves the form locked. Results 0, 1 and 2 each show their own
            // warning; any other value shows nothing.
            if (result == 3) {
                licenseValid = true;
                PlayerPrefs.SetString("LicenseKey", key);
                PlayerPrefs.SetInt("LicenseType", licenseType);
                PlayerPrefs.SetString("LicenseValidDate", validUntil.ToString(LICENSE_TIME_FORMAT));
                PlayerPrefs.Save();
                GUIHandler.ShowMessageDialog("Lisenssi", "Lisenssi hyväksytty.", DialogType.Okay, (param, e) => {
                    PlayerSelector.StartPlayerSelector();
                });
                yield break;
            } else if (result == 0) {
                message = "Lisenssiavain ei ole kelvollinen. Tarkista oikeinkirjoitus.";
            } else if (result == 1) {
                message = "Lisenssiavain on vanhentunut.";
            } else if (result == 2) {
                message = "Liikaa aktivointeja lisenssiavaimelle. Ota yhteys käyttäjätukeen.";
            }
            if (message != null) {
                GUIHandler.ShowMessageDialog("Lisenssi", message, DialogType.Warning, null);
            }
        }
        input.interactable = true;
        okButton.interactable = true;
    }

    internal static bool LicenseCodeSet() {
        if (!licenseChecked) {
            // Cached after the first call; a non-empty saved key counts as valid.
            licenseValid = !string.IsNullOrEmpty(PlayerPrefs.GetString("LicenseKey", null));
            licenseChecked = true;
        }
        return licenseValid;
    }
}
