/*
 * Hands a URL to Unity's Application.OpenURL so UI events can open links.
 */
using UnityEngine;

internal class OpenUrl : MonoBehaviour
{
  public void OpenURL(string url)
  {
    Application.OpenURL(url);
  }
}
