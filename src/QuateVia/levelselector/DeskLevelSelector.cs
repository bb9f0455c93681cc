/*
 * Desk-style level selector that offers a single next level and a sticker book. Start wires up the
 * sticker book click and then asks GetNextLevel what comes next. If there is a next level, its
 * name goes into the header and a click on the level button starts it. If not, the button shows
 * the diploma sprite, gets no click listener and loses its transition, and the player name and
 * content texts are shown.
 */
using System.Collections.Generic;
using QuateVia.game;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuateVia.levelselector
{
    public class DeskLevelSelector : BaseLevelSelector
    {
        [Header("DeskLevelSelector")]
        public GameObject levelButton;

        public TextMeshProUGUI headerText;
        public TextMeshProUGUI playerNameText;
        public TextMeshProUGUI contentText;

        public Sprite diploma;
        
        public GameObject stickerBook;
        
        protected override void Start()
        {
            base.Start();
            stickerBook.AddEventListener<MouseClickedEvent>(e => { OpenStickerBook(); });
            var nextLevel = GetNextLevel();
            if (nextLevel != null)
            {
                // disable translation for now:
                headerText.GetComponent<ValtaNix.Localization.ComponentTranslator>().enabled = false;
                headerText.text = nextLevel.VisibleName;
                levelButton.AddEventListener<MouseClickedEvent>(e => { StartNextLevel(); });
            }
            else
            {
                var img = levelButton.GetComponent<Image>();
                if (img != null)
                {
                    img.sprite = diploma;
                }
                playerNameText.gameObject.SetActive(true);
                contentText.gameObject.SetActive(true);
                levelButton.GetComponent<Button>().transition = Selectable.Transition.None;
            }
        }

        public levels.GameLevel GetNextLevel()
        {
            // Asks the level chooser for at most one upcoming level, using the generic module
            // chooser. A null or empty list gives null, which both Start and the robot selector
            // read as nothing left to play.
            List<levels.GameLevel> nextLevel = GameSettings.levelSelection.levelChooser.FindNextPlayLevels(1, genericModuleChooser);
            if (nextLevel != null && nextLevel.Count > 0)
            {
                return nextLevel[0];
            }
            return null;
        }

        private void OpenStickerBook()
        {
            Game.Instance.ActivateModule(SceneName.Stickerbook);
        }

        protected internal override void ProcessLevelCheat()
        {
            Game.Instance.ActivateModule(SceneName.AdminTools);
        }
    }
}
