using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia.levels;
using QuateVia.Analysis;
using QuateVia.sound;

namespace QuateVia.levelselector.stars
{
    /**
     * Single level button in Stars LS: level number, icon, stars and times played. Clicking it starts the level.
     */
    public class StarsLevelButton : MonoBehaviour
    {
        public GameLevel level;
        public TextMeshProUGUI levelNumber;
        public Image levelIcon;
        public Button button;
        public GameObject lockIcon, starsPanel;
        public TextMeshProUGUI timesPlayedText;
        public LevelStars levelStars;

        [Header("Stars")]
        public Image[] starImages;
        public Color starColor = Color.white;
        public Color emptyStarColor = Color.gray;

        void Awake()
        {
            button.onClick.AddListener(SelectLevel);
        }

        /** Shows as many star places as the level can give, and the earned ones filled. */
        public void ShowStars(LevelStars stars)
        {
            // Levels that give no stars hide the whole panel.
            starsPanel.SetActive(stars.maxStars > 0);
            for (int i = 0; i < starImages.Length; ++i)
            {
                // With maxStars 3 and stars 2: images 0 and 1 are filled, 2 is empty, and 3
                // onwards are hidden.
                starImages[i].gameObject.SetActive(i < stars.maxStars);
                starImages[i].color = i < stars.stars ? starColor : emptyStarColor;
            }
        }

        private void SelectLevel()
        {
            SoundEngine.Instance.PlayClickEffect();
            // Goes through the selector so that its StartLevel override applies.
            GameModule.FindModule<StarsLevelSelector>().StartLevel(level);
        }
    }
}
