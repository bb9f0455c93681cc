/*
 * Hides this button in scenes that contain a BaseTrialGame; otherwise clicking it switches to the
 * "Resolution Menu".
 */
using QuateVia.ingame;
using UnityEngine;


public class ResolutionButton : MonoBehaviour
{  
    private void Awake()
    {
        BaseTrialGame trialGame = FindObjectOfType<BaseTrialGame>();

        if (trialGame)
        {
            gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
        MenuManager.Instance.SwitchMenu("Resolution Menu");
    }
}
