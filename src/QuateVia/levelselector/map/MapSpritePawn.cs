/*
 * Draws a map pawn with sprites: Picture uses one cached SpriteRenderer, Alpha sets the opacity of
 * every SpriteRenderer under the pawn, and progress data saves the object's name with its grid
 * position.
 */
namespace QuateVia.levelselector.map {
  using UnityEngine;

  /// <summary>
  /// A pawn shown as a sprite (with possible overlay sprites as children). Its id is the object's name.
  /// </summary>
  public class MapSpritePawn : MapPawn {
    [SerializeField]
    private SpriteRenderer spriteRenderer;

    private float alpha = 1f;

    public Sprite Picture {
      get { return this.SpriteRenderer.sprite; }
      set { this.SpriteRenderer.sprite = value; }
    }

    private SpriteRenderer SpriteRenderer {
      get {
        if (this.spriteRenderer == null) {
          // Looked up once, inactive children included, when nothing was assigned in the
          // inspector.
          this.spriteRenderer = this.GetComponentInChildren<SpriteRenderer>(true);
        }
        return this.spriteRenderer;
      }
    }

    public override float Alpha {
      get { return this.alpha; }
      set {
        // Kept so the getter needn't read renderers back; inactive children get the value too.
        this.alpha = value;
        foreach (var renderer in this.GetComponentsInChildren<SpriteRenderer>(true)) {
          var color = renderer.color;
          color.a = value;
          renderer.color = color;
        }
      }
    }

    public override MapLevelProgress.Pawn GetProgressData() {
      return new MapLevelProgress.Pawn(this.name, this.Positioner.GetPosition());
    }
  }
}
