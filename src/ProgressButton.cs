/*
 * Shows update progress on a button: a per-instance material copy receives the fraction as the
 * _Progress shader float, and the label shows a whole percent. A click toggles a detail panel, and
 * StopDownload forwards to StopListener.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia;

[RequireComponent (typeof(Button), typeof(Image))]
public class ProgressButton : MonoBehaviour
{
	public GameObject progressPanel;
	public ProgressDialogUI progressDialog;
	public Image image;
	private Material mat;
	public TMPro.TextMeshProUGUI text;
	private int nameID;

	public event DefaultDelegate StopListener;

	private void Awake ()
	{
		// The material is copied so that setting _Progress changes only this button, not other
		// images sharing the original material.
		mat = new Material (image.material.shader);
		mat.CopyPropertiesFromMaterial (image.material);
		image.material = mat;
		
		nameID = Shader.PropertyToID ("_Progress");
		mat.SetFloat (nameID, 0f);
		text.text = "0%";
	}
	
	public void UpdateProgress (ProgressUpdate progressUpdate)
	{
		// The cast truncates: 0.999 shows as 99%.
		text.text = string.Format ("{0}%", (int)(progressUpdate.progress * 100));
		mat.SetFloat (nameID, progressUpdate.progress);
		progressDialog.UpdateProgress (progressUpdate);
	}
	
	public void OnClick ()
	{
		if (progressPanel.activeSelf) {
			progressPanel.SetActive (false);
		} else {
			progressPanel.SetActive (true);
		}
	}
	
	public void StopDownload ()
	{
		if (StopListener != null) {
			StopListener ();
		}
	}
}
