/*
 * Turns saved MapLevelProgress pawn entries into map pawns on the grid. Each id is resolved
 * against GameLevels, and when no level matches, the base factory's id-based creation is used
 * instead. Level pawns get a DeepCopy of their GameLevel, a picture from the level or the default
 * icon, and an optional overlay sprite.
 */
namespace QuateVia.levelselector.map {
  using System.Collections.Generic;
  using QuateVia.game;
  using QuateVia.levels;

  using UnityEngine;

  public class MapLevelPawnFactory : MapPawnFactory {
    [SerializeField]
    private Sprite defaultLevelIcon;

    public override List<MapPawn> CreatePawns(MapLevelProgress level, Grid grid, GameEventListener<QuateVia.game.MouseClickedEvent> clickHandler) {
      MapLevelProgress.Pawn[] pawns;
      // A finished level with a valid selection recreates only the selected pawn; otherwise every
      // saved level pawn is created.
      if (level.IsFinished && level.SelectedLevelPawn != null) {
        pawns = new MapLevelProgress.Pawn[1] { level.SelectedLevelPawn.Value };
      } else {
        pawns = level.levelPawns;
      }

      List<MapPawn> createdPawns = new List<MapPawn>();
      foreach (var pawn in pawns) {
        MapPawn actualPawn = null;

        GameLevel actualLevel = GameLevels.Instance.GetLevel(pawn.id);
        if (actualLevel != null) {
          // create deep copy
          actualLevel = actualLevel.DeepCopy();

          // Generic-module levels take their module from the saved pawn entry.
          if(actualLevel.settings.moduleSettings.gameModule == QuateVia.ingame.IngameModule.Generic){
            //set settings from map
            actualLevel.settings.SetBaseSettings(pawn.module);
          }
                    

          actualPawn = this.CreatePawn(actualLevel, grid, new Grid.Coordinate(pawn.row, pawn.column), clickHandler);
        }
        else {
          actualPawn = this.CreatePawn(pawn.id, grid, new Grid.Coordinate(pawn.row, pawn.column), clickHandler);
        }

        if (actualPawn != null) {
          // Pawns of a finished level are still returned, but hidden and made unclickable.
          if (level.IsFinished) {
            actualPawn.gameObject.SetActive(false);
            actualPawn.gameObject.SetClickable(false);
          }
          createdPawns.Add(actualPawn);
        }
      }
      return createdPawns;
    }

    public override MapPawn CreatePawn<T>(T id) {
      // Dispatches on the runtime type of id; any type other than string or GameLevel returns
      // null.
      if (id.GetType() == typeof(string)) {
        return this.CreateLevelPawn(id as string);
      } else if (id.GetType() == typeof(GameLevel)) {
        return this.CreateLevelPawn(id as GameLevel);
      }
      return null;
    }


    private MapPawn CreateLevelPawn(GameLevel level) {
      // Create a new pawn object from pawn prefab, assign given sprite to it and add input handler class.
      var tilePictures = level.GetLevelPicture();
      // With neither a level picture nor a default icon, no pawn is created and null is returned.
      if (tilePictures == null) {
        if (this.defaultLevelIcon == null) {
          return null;
        }
        tilePictures = new Sprite[1] { this.defaultLevelIcon };
      }
      // The cast gives null unless pawnPrefab is a MapLevelPawn.
      var pawnObject = Object.Instantiate(this.pawnPrefab) as MapLevelPawn;
      pawnObject.name = level.FullName;
      pawnObject.gameLevel = level;
      pawnObject.Picture = tilePictures[0];
      // Overlay icon
      if (tilePictures.Length > 1) {
        // A second picture becomes a child sprite on the Items sorting layer, offset -0.45 on
        // local z from the pawn's main picture.
        GameObject levelSymbolIcon = new GameObject("OverlayIcon");
        SpriteRenderer overlayIconSpriteRenderer = levelSymbolIcon.AddComponent<SpriteRenderer>();
        overlayIconSpriteRenderer.sprite = tilePictures[1];
        overlayIconSpriteRenderer.sortingLayerName = "Items";
        levelSymbolIcon.transform.SetParent(pawnObject.gameObject.transform, false);
        levelSymbolIcon.transform.localPosition = new Vector3(0f, 0f, -0.45f);
      }

      return pawnObject;
    }


    /// <summary>
    /// Looks the name up in GameLevels and builds from a DeepCopy; unknown names give null.
    /// </summary>
    private MapPawn CreateLevelPawn(string ekapeliLevelName) {
      var level = GameLevels.Instance.GetLevel(ekapeliLevelName);
      if (level != null) {
        return this.CreateLevelPawn(level.DeepCopy());
      }
      return null;
    }

  }
}
