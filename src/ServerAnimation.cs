/*
 * Shows a sync status icon: setting Status swaps the Image sprite to the one for that enum value.
 */
using Candlelight;
using UnityEngine;
using UnityEngine.UI;

public class ServerAnimation : MonoBehaviour
{
	public enum AnimStatus
	{
		Uploading,
		Downloading,
		Synchronizing,
		Local
	}

	[SerializeField]
	[PropertyBackingField("Status")]
	private AnimStatus _status = AnimStatus.Local;

	public Sprite UploadingIcon;
	public Sprite DownloadingIcon;
	public Sprite SynchronizingIcon;
	public Sprite LocalIcon;

	public Image icon;

	public AnimStatus Status
	{
		get { return _status; }
		set
		{
			// Setting the current value returns early. Because _status starts as Local, assigning
			// Local first does not apply LocalIcon, so the Image keeps its own sprite until the
			// status changes.
			if (_status == value)
				return;

			_status = value;

			switch (_status)
			{
				case AnimStatus.Downloading:
					icon.sprite = DownloadingIcon;
					break;
				case AnimStatus.Uploading:
					icon.sprite = UploadingIcon;
					break;
				case AnimStatus.Synchronizing:
					icon.sprite = SynchronizingIcon;
					break;
				case AnimStatus.Local:
					icon.sprite = LocalIcon;
					break;
			}
		}
	}
}
