/*
 * Downloads a notice XML from the configured info URL and keeps the first entry whose date range
 * contains the current UTC time. It stores that entry's text, optional link and next scene on one
 * persistent component, then opens the info screen. FindInfo creates that component only outside
 * the Unity editor, unless dev settings enable notices, and only while no lookup exists yet.
 * LoadInfo runs as a coroutine on it. InfoScreen later reads the static lookup's fields. The
 * result is dropped unless SponsorScreen or PlayerSelector is active when the download ends.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using QuateVia.files;
using UnityEngine;
using System.Collections.Generic;
using QuateVia;
using UnityEngine.SceneManagement;


/// <summary>
/// Loads a XML file which describes information for a certain time range.
/// The XML is structured like this:
/// <infoData>
///	  <entry>
///    <startDate>dd.MM.yyyy</startDate>
///    <endDate>dd.MM.yyyy</endDate>
///    <content>Abc def</content>
///    <link>https://domain</link>
///    <nextModule>LaunchScreen</nextModule>
/// </entry>
/// </infoData>
/// </summary>
public class InfoLookup : MonoBehaviour {

	private WWW www;
	/// <summary>
	/// Shared instance set by FindInfo and read by InfoScreen; once it is non-null, FindInfo starts
	/// no further download.
	/// </summary>
	public static InfoLookup lookup;

	public string TextToShow;
	public string link;
	public SceneName NextModule;

	public static void FindInfo()
	{
		DevSettingsManager manager = new DevSettingsManager();
		if ((Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor) || manager.TestNotices())
		{
            if (LaunchConfig.Instance.infoURL != null && lookup == null)
            {
                GameObject lookupObj = new GameObject();
                lookup = lookupObj.AddComponent<InfoLookup>();
                // Keeps the object across scene loads, so the coroutine and the stored fields
                // survive until the info screen reads them.
                DontDestroyOnLoad(lookup);
                lookup.StartCoroutine(lookup.LoadInfo());
            }
		}
	}

	IEnumerator LoadInfo() {
		www = new WWW (LaunchConfig.Instance.infoURL);
		yield return www;

		// A null or empty error string counts as a successful download.
		if (www.error == null || www.error.Length == 0) {
            //info is only shown when the SponsorScreen or PlayerSelector is active
            if (SceneManager.GetActiveScene().name != "SponsorScreen" && SceneManager.GetActiveScene().name != "PlayerSelector")
            {
                yield break;
            }
			try {
				using (XmlReader reader = XmlReader.Create(new StringReader(www.text))) {
					while (reader.ReadToFollowing("entry")) {
					XmlReader entry = reader.ReadSubtree();
					// These locals shadow the fields, so values from an entry outside its date
					// range never reach the instance.
					string TextToShow = null;
					string link = null;
					string dateFormat = "dd.MM.yyyy";
					// Stays LaunchScreen when the entry has no nextModule element.
					SceneName NextModule = SceneName.LaunchScreen;
					// An entry without endDate keeps DateTime's default value, so now < endDate is
					// false and the entry is skipped.
					DateTime startDate = new DateTime();
					DateTime endDate = new DateTime();

						while (entry.Read()) { //move through entry
							if (entry.Name == "startDate") {
								String start = entry.ReadString();
								startDate = DateTime.ParseExact(start, dateFormat, null);
							} else if (entry.Name == "endDate") {
								String end = entry.ReadString();
								endDate = DateTime.ParseExact(end, dateFormat, null);
							} else if (entry.Name == "content") {
								TextToShow = entry.ReadString();
							} else if (entry.Name == "link") {
								link = entry.ReadString();
							} else if (entry.Name == "nextModule") {
								// Enum.Parse throws for a name that is not a SceneName; the catch
								// below logs it and no module is activated.
								NextModule = (SceneName)Enum.Parse(typeof(SceneName), entry.ReadString().Trim());
							}
						}
						DateTime now = DateTime.UtcNow;
						// Both bounds are exclusive, and the parsed dates are midnight values
						// compared against UTC now.
						if (now > startDate && now < endDate) {
							this.TextToShow = TextToShow.Trim();
							this.link = link != null ? link.Trim() : null;
							this.NextModule = NextModule;
							break;
						}
					}
				}
				//activate module only if there is text to show
				if (!String.IsNullOrEmpty(this.TextToShow)) {
					global::QuateVia.Game.Instance.ActivateModule(SceneName.InfoScreen);
				}
			} catch (Exception e) {
				// Any read, parse or lookup error ends up here, and the info screen is not shown.
				Debug.LogException(e);
			}
		} else {
			Debug.Log(www.error);
		}
	}

}
