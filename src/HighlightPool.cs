/*
 * Spawns pooled Highlight effects from one prefab and adds a global offset to each one's position.
 * Each highlight goes back to the pool when its emit callback fires, which happens after its
 * particles have faded.
 */
using UnityEngine;

public class HighlightPool : MonoBehaviour
{
    [SerializeField]
    private Highlight highlightPrefab;
    public Vector3 globalOffset = Vector3.zero;

    void Awake()
    {
        ObjectPool.CreatePool(highlightPrefab, 1);
    }

    public void Highlight(Transform followObject, Vector3 offset, Highlight.HighlightType type)
    {
        var highlight = ObjectPool.Spawn(highlightPrefab);
        highlight.Emit(followObject, offset + globalOffset, type, go =>
        {
            ObjectPool.Recycle(go);
        });
    }
}
