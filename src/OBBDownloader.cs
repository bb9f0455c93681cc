/*
 * A Unity component with a coroutine that finishes on its first step without doing any work.
 */
using UnityEngine;

public class OBBDownloader : MonoBehaviour
{
	[SerializeField]
	private UnityEngine.TextAsset keyFile;

	public System.Collections.IEnumerator DownloadOBBRoutine(QuateVia.BoolDelegate listener)
	{
	    yield break;
    }
}
