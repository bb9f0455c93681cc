/*
 * Builds a multipart form holding the feedback text, the email, the log as UTF-8 bytes, a version
 * string and, when available, a JPEG screenshot, then starts a WWW request with it to the
 * configured feedback server. The bool overload loads the saved screenshot and passes its bytes,
 * or null, to the byte[] overload. The caller gets the WWW back and has to wait on it for
 * completion.
 */
using System.Text;
using UnityEngine;
using QuateVia;

namespace Assets.shared.Script.GBClient.Connection {
	class FeedbackSender {
		
		public FeedbackSender ()
		{
		}

		public static WWW SendFeedback(string text, string email, bool sendScreenshot, string log)
		{
			byte[] screenshotData = null;
			if (sendScreenshot)
			{
				Texture2D screenshot = QuateVia.camera.ScreenShotTaker.LoadScreenshot ();
				if (screenshot != null)
				{
					screenshotData = screenshot.EncodeToJPG ();
				}
			}
			return SendFeedback(text, email, screenshotData, log);
		}

		public static WWW SendFeedback(string text, string email, byte[] screenshot, string log)
		{
			WWWForm form = new WWWForm();
			form.AddField("feedback",text);
			form.AddField("email",email);
			form.AddBinaryData ("log", Encoding.UTF8.GetBytes (log));
			// Joins game name, game ID, build date, version code and platform, e.g. name "Game",
			// ID 3, code 12 on Android gives "Game_3_<build date> v12 Android".
			form.AddField ("version", LaunchConfig.Instance.GameName + "_" + LaunchConfig.Instance.gameID + "_" + VersionInfo.Instance.BuildDateString() +" v"+VersionInfo.Instance.versionCode + " " + Application.platform);
			if (screenshot != null)
			{
				form.AddBinaryData ("screenshot", screenshot);
			}

			WWW www = new WWW(LaunchConfig.Instance.FeedbackServerSettings.ServerURL, form);
			Debug.Log(text);
			
			return www; 
		}
	}
}
