/*
 * Word object of a sentence trial, exposing its selectable cast to DraggableText.
 */
using QuateVia.ingame.sentenceforming;
using QuateVia.levels;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.sentenceforming
{
	public class SentenceTrialObject : UITrialObject
	{
		public DraggableText draggableText { get { return (DraggableText)selectable; } }
	}
}
