/*
 * A trial game that shows the active trial's items as buttons in a grid and reports clicks to the
 * item behaviour. Start reads the ItemType module setting and empties the grid, then starts the
 * level at once when no background scene is set. Each GenerateTrial call re-enables the grid and
 * canvas and has the UIItemFactory build the items. It then lays out each item as image, text or
 * both and wires its button. Finally it plays the instruction and evens out the text sizes.
 */
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    public class PictureMatchingGame : BaseTrialGame
    {
        public enum ModuleParams
        {
            [Template(typeof(MatchingItemType))]
            ItemType
        };

        public enum MatchingItemType
        {
            Image, TextAndImage, Text
        }

        [Header("PictureMatchingGame")]
        public RectTransform contentGrid;

        [SerializeField]
        GameObject levelCanvas;

        MatchingItemType itemType;

        /// <summary>
        /// Builds a fixed level of seven word entries that uses the default sound folder.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("PictureMatchingGame");
            level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;

            level.contentRawData.Add("takki");
            level.contentRawData.Add("lusikka");
            level.contentRawData.Add("kissa");
            level.contentRawData.Add("kukka");
            level.contentRawData.Add("makkara");
            level.contentRawData.Add("päärynä");
            level.contentRawData.Add("potta");

            return level;
        }

        protected override void Start()
        {
            base.Start();

            // Falls back to TextAndImage when the module settings give no ItemType.
            this.itemType = this.adaptation.levelSettings.moduleSettings.GetModuleParam(ModuleParams.ItemType, MatchingItemType.TextAndImage);

            // Clears any children placed in the grid beforehand, before any trial is generated.
            for (int i = this.contentGrid.childCount - 1; i >= 0; i--)
            {
              Destroy(this.contentGrid.GetChild(i).gameObject);
            }

            if (this.backgroundScenes == BackgroundScene.None)
            {
                this.UseTemplateBackground();
                this.PlayLevelInstructionsAndStartTrial();
            }
        }

        protected internal override List<adaptation.TrialItem> GenerateTrial()
        {
            var trialItems = activeTrial.Items;

            var itemGrid = contentGrid.GetComponent<GridLayoutGroup>();
            itemGrid.enabled = true; // Enable because ItemBehaviours may disable it
            this.levelCanvas.SetActive(true);

            var itemTrialItems = (trialItemFactory as UIItemFactory).GenerateGridTrial(trialItems, itemGrid);

            var textTrialItems = new List<TMP_Text>(itemTrialItems.Count);

            // Decrease spacing proportion if more than two columns
            if (itemGrid.constraintCount > 2)
            {
                itemGrid.spacing *= 0.25f;
            }

            // Rebuilds the layout now, so the new items already have their grid sizes before their
            // rects are adjusted below.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.contentGrid);

            foreach (var trialObject in itemTrialItems)
            {
                var itemFrame = trialObject.GetComponent<Image>();
                // Resets the frame to white, clearing any correct or wrong colour that
                // MarkSelectedItem set.
                itemFrame.color = Color.white;

                if (trialObject.itemImage != null)
                {
                    // Pictures are hidden only in Text mode.
                    trialObject.itemImage.gameObject.SetActive(itemType != MatchingItemType.Text);
                }

                // Without a visible picture, the text is stretched over the whole frame with a
                // 25-unit inset on every side.
                if (trialObject.itemImage == null || !trialObject.itemImage.gameObject.activeSelf)
                {
                    var textRectTransform = trialObject.text.rectTransform;
                    textRectTransform.anchorMax = new Vector2(1, 1);
                    textRectTransform.anchorMin = new Vector2(0, 0);
                    textRectTransform.offsetMin = new Vector2(25, 25);
                    textRectTransform.offsetMax = new Vector2(-25, -25);
                }

                // Objects without an Item get neither change. In Image mode the text is hidden and
                // the picture is inset by 25 units; otherwise the text joins the list whose sizes
                // are evened out later.
                if (trialObject.Item != null)
                {
                    if (itemType == MatchingItemType.Image)
                    {
                        // Image only
                        trialObject.text.enabled = false;

                        var itemRectTransform = trialObject.itemImage.rectTransform;
                        itemRectTransform.offsetMin = new Vector2(25, 25);
                        itemRectTransform.offsetMax = new Vector2(-25, -25);
                    }
                    else
                    {
                        textTrialItems.Add(trialObject.text);
                    }
                }

                trialObject.gameObject.StopPulseAnimation();
                trialObject.GetComponent<CanvasGroup>().alpha = 1;

                var button = trialObject.GetComponent<Button>();
                // Clears earlier handlers first, so a reused button does not report a click more
                // than once.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => ItemClicked(trialObject));
            }

            SetTrialInstruction();

            PlayTrialInstruction();

            ItemTextResizer.NormalizeTextSize(textTrialItems);

            return trialItems;
        }

        private void ItemClicked(UITrialObject trialObject)
        {
            // Wraps the click in a BaseEvent whose sender is the clicked object and passes it to
            // the item behaviour.
            var e = new game.BaseEvent();
            e.sender = trialObject.gameObject;

            itemBehaviour.ItemClicked(e);
        }
    }
}
