/*
 * Shows a hidden update button when an XML feed lists a newer build for this platform. Start maps
 * the runtime platform to a device string and fetches GameSettings.UpdateInfoURL once per run. It
 * skips iPhone and a null URL. Fetch reads each version element, and the first GRAPHOGAME entry
 * dated after the build date for this device sets the link and button text and shows the button.
 * Clicked opens the stored link.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;
using QuateVia;
using QuateVia.game;
using QuateVia.player;
using UnityEngine.UI;
using TMPro;

public class VersionCheck : MonoBehaviour
{
	/// <summary>
	/// Static, so only the first instance in a run fetches and later instances keep the button
	/// hidden.
	/// </summary>
	private static bool searched = false;
	private string link;

	public GameObject button;

	private string ourPlatform;

	// Use this for initialization
	void Start()
	{
		button.SetActive(false);

		// Platforms not listed keep "unknown" and still fetch, so they match only entries whose
		// device is "unknown".
		ourPlatform = "unknown";
		bool searchIt = true;

		switch (Application.platform)
		{
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.WindowsEditor:
				ourPlatform = "windows";
				break;
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.OSXEditor:
				ourPlatform = "osx";
				break;
			case RuntimePlatform.LinuxPlayer:
				ourPlatform = "linux";
				break;
			case RuntimePlatform.Android:
				ourPlatform = "android";
				break;
			case RuntimePlatform.IPhonePlayer:
				ourPlatform = "iphone";
				searchIt = false;
				break;
		}

		if(searchIt && !searched)
		{
			// The flag is set before fetching, so a failed fetch is not retried.
			searched = true;

			if(GameSettings.UpdateInfoURL != null)
				StartCoroutine(Fetch());
		}
	}

	private IEnumerator Fetch()
	{
		WWW www = new WWW(GameSettings.UpdateInfoURL);
		yield return www;

		// A null or empty error counts as success.
		if (www.error == null || www.error.Length == 0)
		{
			try{
				using (XmlReader reader = XmlReader.Create(new StringReader(www.text)))
				{
					while (reader.ReadToFollowing("version"))
					{
						try
						{
							XmlReader subtree = reader.ReadSubtree();
							GameID gameid  = 0;
							string link = null;
							string buttontext = null;
							string device = null;
							DateTime versionDate = new DateTime();
							// Dates must be a two-digit day, two-digit month and four-digit year
							// separated by dots. A mismatch throws and skips this entry.
							string dateFormat = "dd.MM.yyyy";

							while(subtree.Read())
							{
								// An unknown gameid name makes Enum.Parse throw, which skips the
								// entry through the inner catch.
								if (subtree.Name == "gameid")
									gameid = (GameID)Enum.Parse(typeof(GameID), subtree.ReadString().Trim());
								else if (subtree.Name == "link")
									link = subtree.ReadString();
								else if (subtree.Name == "device")
									device = subtree.ReadString();
								else if (subtree.Name == "buttontext")
									buttontext = subtree.ReadString();
								else if (subtree.Name == "versionDate")
									versionDate = DateTime.ParseExact(subtree.ReadString(), dateFormat, CultureInfo.CurrentCulture);
							}
							
							// An entry without versionDate keeps DateTime's minimum value and so
							// never counts as newer.
							if((gameid == GameID.GRAPHOGAME) && (VersionInfo.Instance.buildDate < versionDate))
							{
								if(device == ourPlatform)
								{
									// An entry with no link makes Trim throw, and the inner catch
									// moves on to the next entry.
									this.link = link.Trim();
									if(!String.IsNullOrEmpty(buttontext))
									{
										var buttonTextComponent = button.GetComponentInChildren<TextMeshProUGUI>(true);
										if (buttonTextComponent != null)
										{
											buttonTextComponent.text = buttontext;
										}
									}

									button.SetActive(true);
									// The first matching entry wins; later ones are not read.
									break;
								}
							}
						}
						catch (Exception exn)
						{
							Debug.LogException(exn);
							Debug.Log(www.text);
							continue; // no problem with finding a link for specific device
						}
					}
				}
			}
			catch(Exception exn)
			{
				// Something went wrong (probably bad text)
				Debug.LogException(exn);
				Debug.Log(www.text);
			}	
		}
		else
		{
			Debug.Log(www.error);
		}
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void Clicked()
	{
		Application.OpenURL(link);
	}
}
