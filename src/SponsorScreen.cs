/*
 * Startup screen that shows a sponsor logo and then moves on to login or player selection. Awake
 * loads a cached logo file and starts a background download when no cached image was loaded or the
 * last download is at least four days old. On Android with an OBB downloader, Start waits for the
 * OBB before Ready, which sets up services, plays a welcome sound and starts a timer. A click or
 * the timer starts the next module; Escape quits at any time.
 */
using System;
using System.IO;
using QuateVia;
using QuateVia.user;
using System.Collections;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.Protobuf.User;

public class SponsorScreen : MonoBehaviour
{
    public AudioClip[] welcomeSounds;
    public OBBDownloader obbDowloader;
    private bool ready = false;

    public string sponsorImageURL;
    public Image sponsorImage;
    public float showTime = 1F;

    public void Awake()
    {
        try
        {
            if (sponsorImage != null && !String.IsNullOrEmpty(sponsorImageURL))
            {
                bool setImageFromLocalCache = false;
                String cacheDir = Application.temporaryCachePath;
                // Falls back to persistent data when the temporary cache path is null or shorter
                // than four characters.
                if (cacheDir == null || cacheDir.Length < 4)
                    cacheDir = Application.persistentDataPath;
                FileInfo logoFile = new FileInfo(cacheDir + "/sponsors_" + Game.GameID);
                if (logoFile != null && logoFile.Exists)
                {
                    var www = new WWW("file:///" + logoFile.FullName);
                    while (!www.isDone)
                    {
                        // Loop until done
                    }

                    if (www.texture != null)
                    {
                        var sprite = Sprite.Create(www.texture,
                                                   new Rect(0, 0, www.texture.width, www.texture.height),
                                                   new Vector2(0.5f, 0.5f));
                        sponsorImage.sprite = sprite;
                        setImageFromLocalCache = true;
                    }
                }
                bool shouldRetrieveNewLogo = true;

                String lastRetrievedAtString = PlayerPrefs.GetString("sponsorlogoretrieved", null);
                if (lastRetrievedAtString != null)
                {
                    DateTime lastRetrievedAt = DateTime.Now;
                    // If parsing fails, TryParse leaves DateTime.MinValue, so the elapsed time is
                    // huge and a new logo is fetched.
                    DateTime.TryParse(lastRetrievedAtString, out lastRetrievedAt);
                    TimeSpan timeSinceLastSave = DateTime.Now - lastRetrievedAt;

                    // Example: with a cached image and a retrieval 3 days ago, no download
                    // happens. At 5 days, or with no usable cached image, the logo downloads
                    // again.
                    if (timeSinceLastSave.TotalDays < 4)
                    {
                        shouldRetrieveNewLogo = false;
                    }
                }
                if (!setImageFromLocalCache || shouldRetrieveNewLogo)
                {
                    // The download overwrites logoFile in the background, so the new logo is used
                    // the next time this screen loads. The timestamp is saved when the download
                    // starts.
                    BackgroundDownloader.Download(sponsorImageURL, logoFile);
                    PlayerPrefs.SetString("sponsorlogoretrieved", DateTime.Now.ToString());
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    protected void Start()
    {
        if (obbDowloader != null && Application.platform == RuntimePlatform.Android)
        {
            StartCoroutine(obbDowloader.DownloadOBBRoutine(value =>
            {
                if (value == true)
                {
                    StartCoroutine(Ready());
                }
                else
                {
                    Debug.LogError("Failed to load OBB");
                    Application.Quit();
                }
            }));
        }
        else
        {
            StartCoroutine(Ready());
        }
    }

    private IEnumerator Ready()
    {
        EkapeliInitializer.Initialize();

        yield return null;

        InfoLookup.FindInfo();
        if (welcomeSounds != null && welcomeSounds.Length > 0)
            SoundEngine.Instance.Play(welcomeSounds[UnityEngine.Random.Range(0, welcomeSounds.Length)]); // Play one welcome sound after sponsor screen is loaded

        ready = true;
        StartCoroutine(StartGame());
    }

    private IEnumerator StartGame()
    {
        yield return new WaitForSeconds(showTime);
        // Prevents a second call after a click has already started the next module and disabled
        // this component.
        if (enabled)
            StartNextModule();
    }

    void Update()
    {
        if (GInput.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        if (!ready)
        {
            return;
        }

        if (GInput.GetMouseButtonDown(0))
        {
            // Disabling stops Update from handling more clicks. Coroutines keep running, which is
            // why StartGame checks enabled.
            enabled = false;
            StartNextModule();
        }
    }

    void StartNextModule()
    {
        var autoLoginManager = new AutoLoginManager();
        ProtoUserAutoLogin autoLogin = autoLoginManager.GetAutoLogin();
        // Login is shown only when servers are in use and no stored auto-login exists; otherwise
        // player selection starts directly.
        if (QuateVia.game.GameSettings.useServers && autoLogin == null)
        {
            Game.Instance.ActivateModule(SceneName.LoginModule);
        }
        else
        {
            QuateVia.playerselector.PlayerSelector.StartPlayerSelector();
        }
    }
}
