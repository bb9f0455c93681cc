namespace QuateVia.levelselector.map {
  using QuateVia.ingame;
  using QuateVia.levels;
  using QuateVia.ValtaNix.serialization;

  using UnityEngine;
	/**
	 * Script for LevelPawn prefab, it's used to reference the actual GameLevel object (under
	 * Resources folder) that is assigned for the prefab.
	 */
	public class MapLevelPawn: MapSpritePawn {
		public GameLevel gameLevel;

		public override void Activate() {
      ErrorLog.LogInfo("Starting level " + this.gameLevel.FullName);
			QuateVia.ingame.GameHandler.Instance.StartLevel(this.gameLevel);
		}

    public override MapLevelProgress.Pawn GetProgressData()
    {
      var data = base.GetProgressData();
      // Adds the level's game module to the base progress data, so saved pawn records keep which
      // module the level belongs to.
      data.module = this.gameLevel.settings.moduleSettings.gameModule;

      return data;
    }
	}
}
