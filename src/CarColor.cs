/*
 * Paints each car's first material with one colour drawn at random from a fixed seven-colour
 * palette on wake.
 */
using UnityEngine;

public class CarColor : MonoBehaviour
{

    static readonly Color[] colors = new Color[] { Color.red, Color.green, Color.blue, Color.cyan, Color.gray, Color.magenta, Color.yellow };

    void Awake()
    {
        Color c = colors[RandRange.RandInt(0, colors.Length)];
        GetComponent<Renderer>().materials[0].color = c;
    }
}
