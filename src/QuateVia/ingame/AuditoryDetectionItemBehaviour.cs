/*
 * Item behaviour for the auditory detection module. Before a click goes on to the base correct or
 * wrong handling, it fetches adaptation parameters for the current trial result and logs them when
 * full logging is on. GetVisibleAnswers sorts the two shown items' rich text into correct and
 * wrong lists by their target flag.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using QuateVia.ui.menus;
using Quatevia.levels;

namespace QuateVia.ingame
{
/// <summary>
/// Auditory detection item behaviour.
/// </summary>
public class AuditoryDetectionItemBehaviour : BaseItemBehaviour
{
	private AuditoryDetection module;

	void Start()
	{
		// GetVisibleAnswers reads both trial objects through this reference, which is set only
		// here.
		module = this.baseModule as AuditoryDetection;
	}

	public override void GetVisibleAnswers(List<string> correctItems, List<string> wrongItems)
	{
		var trialItems = new TrialItem[] { module.item1.Item, module.item2.Item };
		foreach (var item in trialItems)
		{
			if (item.isTarget)
			{
				correctItems.Add(item.RichText);
			}
			else
			{
				wrongItems.Add(item.RichText);
			}
		}
	}

	internal protected override void CorrectItemClicked(GameObject gameItem)
	{
		LogTrialResultParams();
		base.CorrectItemClicked(gameItem);
	}

	internal protected override void WrongItemClicked(GameObject gameItem)
	{
		LogTrialResultParams();
		base.WrongItemClicked(gameItem);
	}

	private void LogTrialResultParams()
	{
		// The parameters are fetched before the logging check, so GetTrialAdaptationParams runs on
		// every click at any logging level.
		List<LogEventParameter> trialAdaptationParams = ((AuditoryDetectionAdaptation)baseModule.adaptation).GetTrialAdaptationParams(baseModule.trialResult);
		if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs) && trialAdaptationParams != null)
		{
			GameLogger.instance.LogTrialEvent(GameLogEventType.AdaptationParams, trialAdaptationParams);
		}
	}
}
}
