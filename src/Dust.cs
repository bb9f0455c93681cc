/*
 * Gives one background dust sprite a random look and placement once at start: a sprite from the
 * set, a grey shade between black and 0.75 with 0.4 to 0.75 alpha, a random turn, a size and an
 * offset near the origin, then the background layer.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class Dust : MonoBehaviour 
{
    
    public Sprite[] dustSprites;
    
    SpriteRenderer _renderer;
    
    void Start () 
    {
        _renderer = GetComponent<SpriteRenderer>();
        
        Sprite mySprite = dustSprites[RandRange.RandInt(0, dustSprites.Length)];
        _renderer.sprite = mySprite;
        
        // Shrinks the size and offset ranges alike, e.g. a drawn size of 2.0 becomes 1.5.
        float _scale = 0.75f;
        
        float _color = RandRange.RandFloat(0.0f, 0.75f);
        float _alpha = RandRange.RandFloat(0.4f, 0.75f);
        
        _renderer.color = new Color(_color, _color, _color, _alpha);
        gameObject.SetAngle(RandRange.RandFloat(0f, Mathf.PI * 2f));
        
        float _size = RandRange.RandFloat(0.5f, 3.0f) * _scale;
        gameObject.SetScale(_size);
        
        float _randX = RandRange.RandFloat(-1.75f, 1.75f) * _scale;
        float _randY = RandRange.RandFloat(-1.75f, 1.75f) * _scale;
        
        gameObject.SetLogicalPosition(_randX, _randY);
        
        gameObject.SetObjectLayer(ObjectLayer.Background);
    }
}
