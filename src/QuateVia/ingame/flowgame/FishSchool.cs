/*
 * Moves a background fish-school sprite sideways across the view of the camera found at start.
 * Start picks a scale, a sprite, a fainter alpha, a signed speed and a spot near that camera.
 * Update shifts the sprite each frame and wraps it to the other side when it drifts out.
 */
using UnityEngine;
using QuateVia.adaptation;

namespace QuateVia.ingame.flowgame
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class FishSchool : MonoBehaviour 
    {
        public float speed;
        
        public Sprite[] fishSchoolSprites;
        
        SpriteRenderer _renderer;

        Camera renderingCamera;
        
        void Start () 
        {
            _renderer = GetComponent<SpriteRenderer>();
            renderingCamera = gameObject.RenderingCameras(true)[0];
            
            float _scale = RandRange.RandFloat(0.33f, 0.5f);
            gameObject.SetScale(_scale);
            
            if (fishSchoolSprites.Length > 0)
                _renderer.sprite = fishSchoolSprites[RandRange.RandInt(0, fishSchoolSprites.Length)];
                
            float _alpha = RandRange.RandFloat(0.4f, 0.8f);
            
            Color _color = _renderer.color;
            _color.a *= _alpha;
            _renderer.color = _color;

            // Random direction with a magnitude scaled by size, e.g. 0.075 × 2 × 0.4 = 0.06 units
            // per second; schools moving right get a negated X scale so they face their way.
            speed = RandRange.RandFloat(0.05f, 0.1f) * 
                        (RandRange.RandBool() ? -2.0f : 2.0f) * _scale;
            if (speed >= 0.0f)
                gameObject.SetScaleX(-_scale);

            float _x = renderingCamera.transform.position.x;
            float _y = renderingCamera.transform.position.y;

            gameObject.SetLogicalPosition(_x + RandRange.RandFloat(-1.5f, 1.5f), 
                                          _y + RandRange.RandFloat(-0.8f, 0.8f));
        }
        
        void Update () 
        {
            float _x = renderingCamera.transform.position.x;
            float _y = renderingCamera.transform.position.y;
            float _width = 1.5f;
            
            gameObject.SetLogicalPositionX(gameObject.GetLogicalPositionX() + speed * Time.deltaTime);
            
            // Beyond 1.5 units from the camera the school reappears 1.25 units in on the far side
            // at a new height; the 0.25 gap keeps it from wrapping back on the next frame.
            if (gameObject.GetLogicalPositionX() < _x - _width)
            {
                gameObject.SetLogicalPositionX(_x + 1.25f);
                gameObject.SetLogicalPositionY(_y + RandRange.RandFloat(-0.7f, 0.7f));
            }
            else if (gameObject.GetLogicalPositionX() > _x + _width)
            {
                gameObject.SetLogicalPositionX(_x - 1.25f);
                gameObject.SetLogicalPositionY(_y + RandRange.RandFloat(-0.7f, 0.7f));
            }
        }
    }
}
