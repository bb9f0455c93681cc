/*
 * Answer entry whose number follows its position among its siblings. It can be picked with that
 * number on the main or numpad keys, which forwards the choice to the active trial game's item
 * behaviour as a click.
 */
using QuateVia.game;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.dialoguegame
{
	public class DialogueTrialObject : UITrialObject
	{
		public RectTransform rectTrans;
		public TextMeshProUGUI answerText;
		public TextMeshProUGUI answerNumberText;

		private int answerNumber = 0;
		private readonly KeyCode[] numericKeys = { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3 , KeyCode.Alpha4
												   , KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8
												   , KeyCode.Alpha9 };
		private readonly KeyCode[] numpadKeys = { KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4, KeyCode.Keypad5
												   , KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.Keypad9 };

		void Update()
		{
			if (rectTrans.hasChanged)
			{
				// The third child gets number 3 and answers to Alpha3 or Keypad3; the key tables
				// cover numbers 1 to 9.
				answerNumber = rectTrans.GetSiblingIndex() + 1;
				answerNumberText.SetText("{0}", answerNumber);
			}

			if (selectable.IsInteractable())
			{
				KeyCode key = numericKeys[answerNumber - 1];
				KeyCode numpadKey = numpadKeys[answerNumber - 1];
				if (GInput.GetKeyDown(key) || GInput.GetKeyDown(numpadKey))
				{
					Answered();
				}
			}
		}

		public void Answered()
		{
			BaseEvent ev = new BaseEvent();
			ev.sender = gameObject;
			GameModule.FindModule<BaseTrialGame>().itemBehaviour.ItemClicked(ev);
		}
	}
}
