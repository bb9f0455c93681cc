/*
 * Supplies neutral stats for any player: a Normal alert level, no main progress (false support,
 * zero value), null alert and stat row lists, and trial processing whose begin and end do nothing
 * and which returns true for every trial. Every member is virtual, so a subclass can override only
 * some of them.
 */
using System.Collections.Generic;
using QuateVia.Protobuf.Logging;
using QuateVia.player;
using QuateVia.player.alerts;

/// <summary>
/// Default player stats provider, which just returns some nothings.
/// </summary>
public class DefaultPlayerStatsProvider : IPlayerStatsProvider, IProcessPlayerData {

    public virtual PlayerAlertLevel GetPlayerAlertLevel(Player player) {
        return PlayerAlertLevel.Normal;
    }

    public virtual bool SupportsPlayerMainProgress() {
        return false;
    }

    public virtual float GetPlayerMainProgress(Player player) {
        return 0;
    }

    public virtual List<PlayerManagerElement.AlertRow> GetAlertRows(Player player) {
        return null;
    }

    public virtual List<PlayerManagerElement.BasicStatRow> GetBasicStatRows(Player player) {
        return null;
    }

    public virtual void OnPlayerDataProcessBegin(Player player) { }

    public virtual bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial) { return true; }
    public virtual void OnPlayerDataProcessEnd(Player player) { }
}
