/*
 * Lets a car be blown up by a mouse press: driving and the body mesh stop, the headlight goes off,
 * the explosion shows and the object is destroyed after its audio clip.
 */
using UnityEngine;
using QuateVia.game;

public class CarExplosion : MonoBehaviour
{
    public GameObject explosion;
    public GameObject headLight;

    void Start()
    {
        gameObject.AddEventListener<MouseDownEvent>(Explosion);
    }

    /// <summary>
    /// Being static, it acts on the object in e.sender and fetches that object's own CarExplosion
    /// for the light and effect references.
    /// </summary>
    static void Explosion(MouseEvent e)
    {
        GameObject bomb = e.sender;

        bomb.GetComponent<CarNavigation>().enabled = false;
        bomb.GetComponent<MeshRenderer>().enabled = false;
        bomb.GetComponent<AudioSource>().enabled = true;

        CarExplosion exp = bomb.GetComponent<CarExplosion>();
        exp.headLight.SetActive(false);
        exp.explosion.SetActive(true);

        // Destruction waits for the clip length plus 0.1 s, so a 2 s clip removes the car after
        // 2.1 s.
        float boom = bomb.GetComponent<AudioSource>().clip.length + 0.1f;
        UnityEngine.Object.Destroy(bomb, boom);

        exp.enabled = false;
    }

}
