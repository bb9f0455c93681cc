/*
 * Shows or hides the internet warning object every frame from failure flags on the scene's
 * PlayerSelector, but only while GameSettings.useServers is set. When servers are off, the warning
 * keeps whatever active state it already had.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.playerselector;
using QuateVia.game;

public class ConnectionWarnings : MonoBehaviour
{
    public GameObject internetWarning;
    public GameObject authServerWarning;
    public GameObject gameServerWarning;
    public GameObject logServerWarning;
    public GameObject dataPingButton;
    PlayerSelector playerSelector;

	// Use this for initialization
	void Start ()
    {
        playerSelector = FindObjectOfType<PlayerSelector>();
       
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (GameSettings.useServers)
        {
            // A failure in any one of loading profiles, sending player data or sending log data
            // turns on the same single warning, and it goes off only once all three flags are
            // clear.
            if (playerSelector.UnableToLoadPlayerProfilesFromServer || playerSelector.UnableToSendPlayerDataToServer || playerSelector.UnableToSendLogDataToServer)
            {
                internetWarning.SetActive(true);
            }
            else
            {
                internetWarning.SetActive(false);
            }
        }
	}
}
