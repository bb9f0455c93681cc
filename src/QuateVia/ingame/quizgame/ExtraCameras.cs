/*
 * Switches between the player, host and audience close-up cameras, with at most one active at a
 * time, and tells the Animator whether any camera is shown.
 */
using QuateVia.ingame;
using QuateVia.ingame.quizgame;
using UnityEngine;

namespace QuateVia.ingame.quizgame
{
	public class ExtraCameras : MonoBehaviour
	{
		public GameObject playerCamera;
		public GameObject hostCamera;
		public GameObject audienceCamera;
		public GameObject canvas;
		public CameraPathAnimator audienceCameraPath;

		public void ShowCamera(string cam)
		{
			ExtraCamName kamera = ExtraCamName.none;

			if (!string.IsNullOrEmpty(cam))
			{
				// Enum.Parse is case-sensitive and throws for a name that is not an ExtraCamName;
				// a null or empty string means none.
				kamera = (ExtraCamName)System.Enum.Parse(typeof(ExtraCamName), cam);
			}

			ShowCamera(kamera);
		}

		public void ShowCamera(ExtraCamName camName)
		{
			playerCamera.SetActive(camName == ExtraCamName.player);
			hostCamera.SetActive(camName == ExtraCamName.host);
			if (camName == ExtraCamName.audience)
			{
				audienceCamera.SetActive(true);
				audienceCameraPath.Stop();
				audienceCameraPath.Play();
				audienceCameraPath.gameObject.SetActive(true);
			}
			else
			{
				audienceCamera.SetActive(false);
				audienceCameraPath.Stop();
				audienceCameraPath.gameObject.SetActive(false);
			}
			// CamVisible is true for every value except none.
			GetComponent<Animator>().SetBool("CamVisible", camName != ExtraCamName.none);
		}
	}
}
