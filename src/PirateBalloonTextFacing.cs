/*
 * Each frame slides the label from its rest point, the parent position plus the initial local
 * offset, toward the main camera until it meets a plane parallel to XY 3.15 units further toward
 * -z. A camera straight ahead on -z puts it at the rest offset plus (0, 0, -3.15).
 */
using UnityEngine;
using QuateVia.utils;

[RequireComponent(typeof(TMPro.TextMeshPro))]
public class PirateBalloonTextFacing : MonoBehaviour
{
    private TMPro.TextMeshPro tmp;
    private Vector3 initialLocalPosition;

    void Awake()
    {
        tmp = GetComponentInChildren<TMPro.TextMeshPro>();
        initialLocalPosition = transform.localPosition;
    }

    void Update()
    {
        var target = transform.parent.position + initialLocalPosition;
        var camera = Camera.main;
        var textPlane = new Plane(-Vector3.forward, target + new Vector3(0, 0, -3.15f));
        var ray = new Ray(target, camera.transform.position - target);
        float enter;
        if(textPlane.Raycast(ray, out enter))
        {
            tmp.transform.localPosition = initialLocalPosition + ray.direction.normalized * enter;
        }
    }

}
