/*
 * Shows each trial's MODEL item as text in a dialogue panel and creates the remaining items as
 * answer objects. After an answer, the items are reset and the panel is hidden again.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.dialoguegame
{
	public class DialogueGame : BaseTrialGame
	{
		[Header("DialogueGame")]
		public GameObject dialogue;
		public TMP_Text dialogueText;

		public override GameLevel GetLevelForTesting()
		{
			var level = new GameLevel("DialogueGame");
			level.settings.instructionSettings.instructionsText = "Lue teksti ja valitse sopiva otsikko.";

			// Each group: line starts a trial made of one item tagged itemType MODEL, used as the
			// dialogue text, and answer items, one of which is marked target true.
			level.contentRawData.Add("group:");
			level.contentRawData.Add(@"""Kinkaju elää erilaisissa metsissä, kuten kuivissa trooppisissa metsissä, hakatuissa metsissä, Amazonasin sademetsissä, Atlantin rannikkometsissä, trooppisissa ikivihreissä metsissä ja Surinamen savannialueen metsissä. Elinympäristövaatimuksia ei ole täysin tutkittu.

Laji syö useita kasvi- ja hedelmälajeja. Tärkein yksittäinen ravinnonlähde on viikuna, joka voi kattaa jopa puolet ruokavaliosta. Kinkajulla on pitkä kieli, minkä perusteella lajin arvellaan syövän myös pieniä hyönteisiä, kasvien mettä ja kukkia. Muurahaiset muodostavat kausittain tärkeän ravinnonlähteen."" itemType=""MODEL""");

			level.contentRawData.Add(@"""Keski- ja Etelä-Amerikan metsät""");
			level.contentRawData.Add(@"""Kinjaku syö kasveja ja hedelmiä""");
			level.contentRawData.Add(@"""Kinjakun elinympäristö ja ravinto"" target=""true""");

			level.contentRawData.Add("group:");
			level.contentRawData.Add(@"""Mitäs tähän sanot?"" itemType=""MODEL""");
			level.contentRawData.Add(@"""Vastaan väärin""");
			level.contentRawData.Add(@"""Vastaan oikein"" target=""true""");

			ApplyFeedbackTestSettings(level);

			return level;
		}

		protected internal override List<TrialItem> GenerateTrial()
		{
			foreach (TrialItem trialItem in activeTrial.Items)
			{
				// The MODEL item gets no object of its own; its rich text goes into dialogueText,
				// and if several are present the last one is shown.
				if (trialItem.itemType == ItemType.MODEL)
				{
					dialogueText.text = trialItem.RichText;
				}
				else
				{
					trialItemFactory.CreateItem(trialItem);
				}
			}

			dialogue.SetActive(true);
			return activeTrial.Items;
		}

		internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66F)
		{
			// Waits one second longer than the given delay, 1.66 seconds by default, before
			// resetting the items and hiding the panel.
			yield return new WaitForSeconds(delay + 1f);
			trialItemFactory.ResetTrialItems();

			dialogue.SetActive(false);
		}
	}
}
