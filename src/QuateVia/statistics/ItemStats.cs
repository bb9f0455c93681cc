/*
 * Fills one row of an item statistics view from a list of trials: one coloured block per trial in
 * the graph, the correct-answer percentage, the trial count and a background colour taken from a
 * gradient. Each block's ItemTrialTooltip is handed its trial, its 1-based try number and the
 * shared ItemStatsTooltip to show on press. Graph children are reused across calls; new blocks are
 * created only when there are more trials than children, and surplus children are hidden.
 */
using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace QuateVia.statistics
{
    public class ItemStats : MonoBehaviour
    {
        public LevelStats levelStats;
        public RectTransform graph;
        public TextMeshProUGUI itemNameObj;
        public TextMeshProUGUI timesShownObj;
        public TextMeshProUGUI correctPercentageObj;
        internal int percentage;
        internal int timesShown;
        public Sprite blockSprite;
        public Color correctTrialColor = Color.green;
        public Color wrongTrialColor = Color.red;

        public void SetItem(QuateVia.player.Player player, string item, List<ProtoMiniLogTrial> trials, ItemStatsTooltip tooltipObj, Gradient percentageGradient)
        {
            itemNameObj.text = item;

            int correctTrials = 0;
            
            for (int i = 0; i < trials.Count; i++)
            {
                ProtoMiniLogTrial trial = trials[i];
                
                Image block = GetImage(i);
                if (trial.answerWasCorrect)
                {
                    correctTrials++;
                    block.color = correctTrialColor;
                }
                else
                {
                    block.color = wrongTrialColor;
                }

                ItemTrialTooltip tooltip = block.GetComponent<ItemTrialTooltip>();
                tooltip.trial = trial;
                tooltip.tryNumber = i + 1;
                tooltip.tooltipObj = tooltipObj;
            }
            // Rounded to the nearest whole percent: 2 correct of 3 gives 66.67, shown as 67%.
            percentage = Mathf.RoundToInt(100f * correctTrials / trials.Count);
            correctPercentageObj.text = string.Format("{0}%", percentage);
            timesShown = trials.Count;
            timesShownObj.text = "x" + trials.Count;
            
            // Background gradient
            itemNameObj.transform.parent.GetComponent<Image>().color = percentageGradient.Evaluate(percentage / 100f);

            // Set inactive trials
            for (int i = trials.Count; i < graph.childCount; i++)
            {
                // Leftover blocks from a longer earlier list are hidden rather than destroyed, so
                // GetImage can reactivate them later.
                graph.GetChild(i).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the block at index, reactivating a reused child or creating one with an Image
        /// and an ItemTrialTooltip. With indexes passed in increasing order, a new block lands
        /// exactly at index because index then equals childCount. Reused children must already
        /// carry both components.
        /// </summary>
        private Image GetImage(int index)
        {
            Image block = null;
            if (index >= graph.childCount)
            {
                GameObject block_go = new GameObject("ColorBlock");
                block = block_go.AddComponent<Image>();
                block.type = Image.Type.Sliced;
                block.sprite = blockSprite;
                Transform trans = block_go.transform;

                block_go.AddComponent<ItemTrialTooltip>();
                
                trans.SetParent(graph, false);
            }
            else
            {
                Transform trans = graph.GetChild(index);
                trans.gameObject.SetActive(true);
                
                block = trans.GetComponent<Image>();
            }

            return block;
        }

        public void SortByName()
        {
            
        }

        public void SortByPercentage()
        {
            
        }

        public void SortByTime()
        {
            
        }
    }    
}
