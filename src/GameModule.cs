/*
 * Abstract base for scene modules, located through the GameController-tagged object by FindModule.
 * It provides orthographic camera setup, pixel-to-logical coordinate mapping, and tag-based
 * removal or disabling via GameObjectType. It creates exit and forward buttons from Resources
 * prefabs. Its avatar-scaling hooks allow everything by default, and subclasses must implement
 * ExitModule.
 */
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.sound;

using UnityEngine;

/// <summary>
/// Base class for all game modules *excluding the trial game.
/// </summary>
[DisallowMultipleComponent]
public abstract class GameModule : MonoBehaviour, IAvatarScaler {
	[Header("GameModule")]
	public GameObject exitButton;
	public GameObject forwardButton;
    public bool mustHaveCurrentPlayer = true;

	// module level terminate method.
	public abstract bool ExitModule();

	public virtual bool CanAutoPause
	{
		get { return true; }
	}

	public delegate void ForwardAction();


	/// <summary>
	/// Orthographic size 1 makes the visible height span -1 to 1 world units around the origin; the
	/// camera sits at z -10 with a far plane of at least 20.
	/// </summary>
	public void InitializeOrtographicCamera()
	{
		this.transform.position = new Vector3 (0, 0, 0);
		Camera cam = Camera.main;
		cam.orthographic = true;
		cam.orthographicSize = 1.0f;
		if (cam.farClipPlane < 20.0f) {
			cam.farClipPlane = 20.0f;
		}
		cam.transform.position = new Vector3 (0, 0, -10);
		cam.transform.rotation = new Quaternion (0, 0, 0, 0);
	}

	/// <summary>
	/// Maps a pixel to the range -1 to 1: with width 800, pixel 200 gives 0.25, times 2 is 0.5,
	/// minus 1 is -0.5, while pixel 800 gives 1.
	/// </summary>
	public float GetLogicalCoordinateX(int pixelX){
		return (((((float) pixelX) / Screen.width) * 2) - 1);
	}

	public float GetLogicalCoordinateY(int pixelY){
		return (((((float) pixelY) / Screen.height) * 2) - 1);
	}

	public void RemoveObjectsWithTag(GameObjectType layer){
		GameObject[] go = GameObject.FindGameObjectsWithTag(layer.tag);
		foreach (GameObject o in go) {
			Destroy(o);
		}
	}

	public void DisableObjectsWithTag(GameObjectType layer){
		GameObject[] go = GameObject.FindGameObjectsWithTag(layer.tag);
		foreach (GameObject o in go) {
			o.SetActive (false);
		}
	}

	/// <summary>
	/// Returns null and logs an error when exitButton is already set, including a reference
	/// assigned in the inspector.
	/// </summary>
	protected GameObject CreateExitButton(){
		if (exitButton != null) {
			Debug.LogError ("Trying to create two exit buttons.");
			return null;
		}
		GameObject exitButtonPrefab = Resources.Load("Prefabs/ExitButton") as GameObject;
		exitButton = Instantiate(exitButtonPrefab) as GameObject;
		return exitButton;
	}

	/// <summary>
	/// An existing forward button is reused, but each call adds another click listener, so after
	/// two calls one click runs both actions.
	/// </summary>
	protected GameObject CreateForwardButton(ForwardAction action)
	{
		if (forwardButton == null) {
			forwardButton = Instantiate(Resources.Load("Prefabs/ForwardButton")) as GameObject;
		}
		forwardButton.AddEventListener<MouseClickedEvent> ( (e) => action() );
		return forwardButton;
	}

	public string GetModuleName()
	{
		return GetType().Name;
	}

	/// <summary>
	/// Method for triggering operations when certain body parts of the avatar scale.
	/// </summary>
	/// <returns><c>true</c>, if scaling was allowed, <c>false</c> otherwise.</returns>
	/// <param name="scaleMul">The scale multiplier to body part.</param>
	/// <param name="bodyPart">The body part currently being scaled</param>
	public virtual bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
    {
		// The default allows every scale and leaves scaleMul unchanged.
		return true;
	}

	/// <summary>
	/// Called when player have stopped scaling the avatar.
	/// </summary>
	public virtual void OnAvatarScaleFinished()
	{	
	}

	/// <summary>
	/// With a GUI camera present, the whole camera object is deactivated; otherwise each
	/// GraphoButton-tagged object is deactivated.
	/// </summary>
	public static void DisableGUIButtons()
	{
		Camera c = QuateVia.Game.GetGUICamera();
		if(c != null)
		{
			c.gameObject.SetActive(false);
		}else{
            GameObject[] buttons = GameObject.FindGameObjectsWithTag("GraphoButton");
            foreach (GameObject b in buttons)
            {
                b.SetActive(false);
            }
        }
	}

    public virtual void ProcessModuleCheat()
    {

    }

   

    /// <summary>
    /// Enables or disables every Robot component in the scene to match the flag.
    /// </summary>
    internal virtual void SetTestRobotActive(bool testRobotActive)
    {
		Debug.Log("Test Robot " + testRobotActive);
        Robot[] robots = GameObject.FindObjectsOfType<Robot>();
        foreach(Robot r in robots)
        {
            r.enabled = testRobotActive;
        }
    }

    public static GameModule FindModule()
    {
        return FindModule<GameModule>();
    }

    /// <summary>
    /// Returns null when no GameController-tagged object exists or when it has no component of type
    /// T.
    /// </summary>
    public static T FindModule<T>() where T : GameModule
    {
        GameObject gameController = GameObject.FindGameObjectWithTag("GameController");
        if (gameController != null)
            return gameController.GetComponent<T>();
        return null;
    }
}

/// <summary>
/// Wraps a tag string; the static instances name the tags passed to RemoveObjectsWithTag and
/// DisableObjectsWithTag.
/// </summary>
public class GameObjectType
{

    public GameObjectType(string tag)
    {
        this.tag = tag;
    }
    public static GameObjectType BACKGROUNDIMAGE = new GameObjectType("TAG_BACKGROUNDIMAGE");

    public static GameObjectType BACKGROUND = new GameObjectType("TAG_BACKGROUND");

    public static GameObjectType INGAME = new GameObjectType("TAG_INGAME");

    public static GameObjectType GUI = new GameObjectType("TAG_GUI");

    public static GameObjectType TOP = new GameObjectType("TAG_TOP");

    public string tag;
}
