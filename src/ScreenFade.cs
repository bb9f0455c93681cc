/*
 * Draws a full-screen tinted overlay that moves from one colour to another over a set time,
 * started by the static StartAlphaFade. A single instance is created lazily on the game's
 * persistent object. Update advances the colour using unscaled real time, and OnGUI paints a
 * stretched 1x1 white texture tinted with that colour. With disableWhenDone set, the component
 * turns itself off once the fade ends, which also stops the drawing.
 */
using UnityEngine;
public class ScreenFade : MonoBehaviour
{
    private Color startColor = new Color(0, 0, 0, 1);
    private Color targetColor = new Color(0,0,0,0);

    private Texture2D fadeTexture;
    private float lastTime;
    private float elapsedTime;
    private float fadeTime;
    private bool disableWhenDone;

    private Color currentColor = new Color(0, 0, 0, 0);

    public int fadeGUIDepth = -1000;

    /// <summary>
    /// Set by Awake, so a ScreenFade added by any other means also becomes the shared instance.
    /// </summary>
    static ScreenFade _instance = null;

    static ScreenFade Instance
    {
        get
        {
            // After the game has exited, no new component is made and null can be returned.
            if (_instance == null && !QuateVia.Game.Exited)
                _instance = QuateVia.Game.PersistentObject.AddComponent<ScreenFade>();

            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
        // create fadeTexture, solid, white, 1x1 pixel
        fadeTexture = new Texture2D(1, 1);
        // White lets GUI.color alone decide the overlay's colour and alpha.
        fadeTexture.SetPixel(0, 0, new Color(1, 1, 1, 1));
        fadeTexture.Apply();
        
    }

    void OnDestroy()
    {
        if (fadeTexture != null)
        {
            DestroyImmediate(fadeTexture);
        }
    }

    void Update()
    {
        // Real time keeps fades running while Time.timeScale is zero.
        float time = Time.realtimeSinceStartup;
        elapsedTime += time - lastTime;
        lastTime = time;

        if (fadeTime > 0)
        {
            // Lerp clamps its factor, so once elapsedTime passes fadeTime the colour stays at the
            // target; with a 2 s fade, 1 s in gives the midpoint.
            currentColor = Color.Lerp(startColor, targetColor, elapsedTime / fadeTime);
        }
        else
        {
            // A zero or negative duration jumps straight to the target colour.
            currentColor = targetColor;
        }

        if (elapsedTime >= fadeTime && disableWhenDone)
        {
            // A disabled behaviour gets no OnGUI calls, so the overlay disappears even when the
            // target colour is opaque.
            this.enabled = false;
        }

    }

    void OnGUI()
    {

        // A fully transparent colour skips drawing altogether.
        if (currentColor.a > 0)
        {
            
            Color oldGUIColor = GUI.color;
            GUI.color = currentColor;
            // GUI.depth draws lower values on top, so -1000 places the fade above OnGUI layers at
            // the default depth.
            GUI.depth = fadeGUIDepth;
            // One pixel of overlap on each side covers the screen edges.
            GUI.DrawTexture(new Rect(-1, -1, Screen.width + 2, Screen.height + 2), fadeTexture);
            GUI.DrawTexture(new Rect(-1, -1, Screen.width + 2, Screen.height + 2), fadeTexture);
            GUI.color = oldGUIColor;
        }
    }

    public static void StartAlphaFade(Color fromColor, Color toColor, float fadeDuration, float fadeDelay = 0, bool disableWhenDone = true)
    {
        // set up parameters for fade in/out
        Instance.enabled = true;
        // Resetting lastTime keeps the first Update from counting time that passed before the fade
        // started.
        Instance.lastTime = Time.realtimeSinceStartup;
        Instance.fadeTime = fadeDuration;
        Instance.disableWhenDone = disableWhenDone;
        Instance.elapsedTime = 0;
        Instance.startColor = fromColor;
        Instance.targetColor = toColor;
    }

    void OnApplicationQuit()
    {
        // Once this is cleared at quit, Instance creates a new component only while Game.Exited is
        // false.
        _instance = null;
    }
}
