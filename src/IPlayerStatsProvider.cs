/*
 * Extends player data processing with a per-player alert level, an optional main progress value,
 * and rows of basic stats and alerts for the player manager element.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.player.alerts;

public interface IPlayerStatsProvider : IProcessPlayerData
{
	PlayerAlertLevel GetPlayerAlertLevel(Player player);

	bool SupportsPlayerMainProgress();
	float GetPlayerMainProgress(Player player);

	List<PlayerManagerElement.BasicStatRow> GetBasicStatRows(Player player);

	List<PlayerManagerElement.AlertRow> GetAlertRows(Player player);
}
