/*
 * Saves a URL's content to a file in the background. Download adds this component to a new
 * GameObject that is kept across scene loads. Its Start coroutine waits for the request, writes
 * any non-empty data, logs write errors and then destroys the object.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class BackgroundDownloader : MonoBehaviour
{
	private string url;
	private FileInfo file;

	void Start()
	{
		StartCoroutine(DownloadInternal());
	}

	private IEnumerator DownloadInternal()
	{
		WWW www = new WWW(url);
		yield return www;

		byte[] data = www.bytes;
		if (data != null && data.Length > 0)
		{
			try
			{
				File.WriteAllBytes(file.FullName, data);
				Debug.Log("Downloaded " + data.Length + " bytes to " + file.FullName);
			}
			catch (System.IO.IOException e)
			{
				Debug.LogWarning("Unable to save downloaded file " + file.FullName);
				Debug.LogWarning(e);
			}
		}

		Destroy(gameObject);
	}

	void Update()
	{

	}

	/// <summary>
	/// Start reads url and file later than this method runs, so assigning them after AddComponent
	/// is still in time.
	/// </summary>
	internal static void Download(string url, FileInfo file)
	{
		var gameObj = new GameObject();
		gameObj.name = "Background download";
		DontDestroyOnLoad(gameObj);

		var cmp = gameObj.AddComponent<BackgroundDownloader>();
		cmp.url = url;
		cmp.file = file;
	}
}
