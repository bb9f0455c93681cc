/*
 * Fills one stream button in the stream row. SetStream either shows a locked state or computes
 * progress and star totals from the player's played levels, and reports through streamPassed
 * whether every level is passed; StarsLevelSelector uses that flag to lock later streams.
 * SelectStream opens the level view with a DeepCopy of the stream stored by SetStream, so
 * SetStream must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia.levels;
using QuateVia.Analysis;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.game;
using QuateVia.Protobuf.Player;
namespace QuateVia.levelselector.stars
{
    /**
     * Single stream selector button in Stars LS.
     */
    public class StarsStreamButton : MonoBehaviour
    {
        public TextMeshProUGUI streamName, streamDescription, starCount;
        public GameObject starsPanel, lockImage;
        public Slider progressBar;
        public Button button;
        public Image image;
        public StreamStatsButton streamStatsButton;
        public GameObject perfectGlow, passedMark;
        [Header("Stars")]
        public Image star;
        public Color allStarsColor;
        public Color greydStarColor;
        public GameObject starGlow;
        private GameLevelStream stream;

        public void SetStream(GameLevelStream stream, bool locked, PulseAnimationSynched pulse, out bool streamPassed)
        {
            this.stream = stream;
            streamName.text = stream.streamName;
            if (locked)
            {
                lockImage.gameObject.SetActive(true);
                button.interactable = false;
                streamDescription.gameObject.SetActive(false);
                progressBar.gameObject.SetActive(false);
                starsPanel.gameObject.SetActive(false);
                // A locked stream always reports not passed and hides progress, stars and stats.
                streamPassed = false;
                streamStatsButton.gameObject.SetActive(false);
                perfectGlow.SetActive(false);
                passedMark.SetActive(false);
            }
            else
            {
                lockImage.gameObject.SetActive(false);
                button.interactable = true;
                if (stream.description != null)
                {
                    streamDescription.text = stream.description;
                    streamDescription.gameObject.SetActive(true);
                }
                else
                {
                    streamDescription.gameObject.SetActive(false);
                }

                PlayedLevels playedLevels = PlayerHandler.CurrentPlayer.playedLevels;
                int nextLevelIndex = playedLevels.NextLevelIndex(stream);
                // Passed when the next level index reaches the level count: 8 levels with next
                // index 8 is passed; index 5 gives a 5 / 8 = 0.625 progress bar.
                streamPassed = nextLevelIndex == stream.streamLevels.Count;

                float progressValue = (float)nextLevelIndex / stream.streamLevels.Count;
                progressBar.value = progressValue;
                progressBar.gameObject.SetActive(true);

                starsPanel.gameObject.SetActive(true);
                int starsPassed = 0, maxStars = 0;
                // Stars are summed over every level in the stream, inactive ones included, using
                // stored results.
                for (int i = 0; i < stream.streamLevels.Count; ++i)
                {
                    GameLevel level = stream.streamLevels[i];
                    LevelStars levelStars = playedLevels.GetLevelStars(level, null);
                    starsPassed += levelStars.stars;
                    maxStars += levelStars.maxStars;
                }
                // Glow needs both all stars earned and a pulse to join; 0 / 0 counts as all stars.
                if (starsPassed >= maxStars && pulse != null)
                {
                    perfectGlow.SetActive(true);
                    starGlow.SetActive(true);
                    pulse.AddTarget(starGlow.transform);
                }
                else
                {
                    perfectGlow.SetActive(false);
                    starGlow.SetActive(false);
                }
                passedMark.SetActive(streamPassed);

                // Fewer than all stars greys the star and wraps the earned count in a rich-text
                // color tag.
                if (starsPassed<maxStars)
                {
                    star.color = greydStarColor;
                    starCount.text = string.Format("<color=#A8A8A8>{0}</color> / {1}", starsPassed, maxStars);
                    
                }
                else
                {
                    star.color = allStarsColor;
                    starCount.text = string.Format("{0} / {1}", starsPassed, maxStars);
                }
                streamStatsButton.gameObject.SetActive(true);
                // The stats button gets the same stream so it can open its stats panel.
                streamStatsButton.stream = stream;
            }
        }

        public void SelectStream()
        {
            SoundEngine.Instance.PlayClickEffect();
            StarsLevelSelector starsModule = GameModule.FindModule<StarsLevelSelector>();    
            starsModule.ShowStreamLevels(stream.DeepCopy());
        }
        
    }
}
