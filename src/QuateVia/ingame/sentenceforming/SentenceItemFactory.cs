/*
 * Builds the word objects of a sentence trial and the holders they are placed into. Target and
 * distractor words become draggable, clickable objects. Preview words are shown in
 * previewTextColor, locked, and put into a Predetermined holder. Holders are pooled: AddWordHolder
 * reuses an inactive one or instantiates the prefab, then appends it to the sentence layout.
 * ResetWordHolders empties every holder and parks them all in wordHoldersPool.
 */
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.sentenceforming
{
    public class SentenceItemFactory : UIItemFactory
    {
        [Header("SentenceItemFactory")]
        public SentencePanel sentencePanel;

		[SerializeField]		//Set and created in play scene
		GameObject wordHolderPrefab;
        public Transform wordHoldersPool;
		[SerializeField]        //Set in the editor
		Camera itemsCamera;     // Separate camera for only items layer to avoid affecting their sorting order

        public Color selectableColor;

        public Color previewTextColor;

        private List<GameObject> wordHolders = new List<GameObject>();


        public override BaseTrialObject CreateItem(TrialItem item)
        {
            // Only targets and distractors can be created here. Any other type logs a warning and
            // returns null.
            if (item.itemType != ItemType.TARGET && item.itemType != ItemType.DISTRACTOR)
            {
                Debug.LogWarning("Cannot create item from ItemType " + item.itemType + "(" + item.name + ")");
                return null;
            }

            SentenceTrialObject wordObj = (SentenceTrialObject)base.CreateItem(item);
            wordObj.draggableText.Init(sentencePanel, (RectTransform)ActiveTrialItemsHolder, itemsCamera);
            wordObj.selectable.image.enabled = true;
            wordObj.draggableText.enabled = true;
            wordObj.selectable.enabled = true;
            wordObj.name = item.name;
            wordObj.text.color = Color.black;

            // An object that still reports InPlace is detached from its holder and moved back
            // before use.
            if (wordObj.draggableText.InPlace)
            {
                wordObj.draggableText.Holder = null;
                wordObj.draggableText.ResetPos();
            }

            // Only targets add a holder, so distractors add spare words without adding slots.
            if (item.itemType == ItemType.TARGET)
            {
                AddWordHolder();
            }

            return wordObj;
        }

        public void AddPreviewItem(TrialItem item, int index)
        {
            SentenceTrialObject wordObj = (SentenceTrialObject)base.CreateItem(item);
            wordObj.draggableText.Init(sentencePanel, (RectTransform)ActiveTrialItemsHolder, itemsCamera);
            wordObj.name = item.name;
            // Preview words cannot be dragged or clicked, and they are coloured with
            // previewTextColor.
            wordObj.selectable.image.enabled = false;
            wordObj.draggableText.enabled = false;
            wordObj.selectable.enabled = false;
            wordObj.text.color = previewTextColor;
            
            // index must be a valid child index of the layout. Status is set after CurrentText
            // because the setter marks the holder Used.
            WordPosition wordPos = sentencePanel.sentenceLayout.transform.GetChild(index).GetComponent<WordPosition>();
            wordPos.CurrentText = wordObj;
            wordPos.status = WordPosition.WordPositionStatus.Predetermined;
        }

        public void AddWordHolder()
        {
            GameObject wordHolder = null;
            // Takes the first inactive holder from the pool. If none is inactive, it instantiates
            // a new one and adds it to the list.
            for (int i = 0; i < wordHolders.Count; i++)
            {
                GameObject holder = wordHolders[i];
                if (!holder.activeSelf)
                {
                    wordHolder = holder;
                    break;
                }
            }

            if (wordHolder == null)
            {
                wordHolder = Instantiate(wordHolderPrefab);
                wordHolders.Add(wordHolder);
            }

            // SetParent appends the holder as the last child, so holders appear in the order they
            // were added. Its first child is re-enabled on each reuse.
            wordHolder.transform.SetParent(sentencePanel.sentenceLayout.transform, false);
            wordHolder.SetActive(true);
            wordHolder.transform.GetChild(0).gameObject.SetActive(true);
        }

        public void ResetWordHolders()
        {
            foreach (GameObject holder in wordHolders)
            {
                // Clearing CurrentText sends any word back and marks the holder Free before the
                // holder is hidden and moved to the pool.
                WordPosition currentWord = holder.GetComponent<WordPosition>();
                currentWord.CurrentText = null;
                holder.SetActive(false);
                holder.transform.SetParent(wordHoldersPool, false);
            }
        }

        public void SetItemsHoldersEnabled(bool value)
        {
            ActiveTrialItemsHolder.gameObject.SetActive(value);
        }
    }
}
