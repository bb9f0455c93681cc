/*
 * Attribute holding a fixed min and max pair, set once by its constructor.
 */
using UnityEngine;

[System.Serializable]
public class MinMaxSliderAttribute : PropertyAttribute {

    public readonly float max;
    public readonly float min;

    public MinMaxSliderAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
