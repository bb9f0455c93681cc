/*
 * A scroll item's side of the culling pair. It caches its CulledImage children, reports its world
 * corners to ScrollRectCulling and shows or hides all cached images at once. It also removes
 * itself from the parent's list when destroyed.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ScrollItemCulling : MonoBehaviour
{
    RectTransform _transform;
    CulledImage[] images;
    ScrollRectCulling cullingParent;
    public ScrollRectCulling CullingParent
    {
        private get { return cullingParent; }
        set
        {
            cullingParent = value;
            // Images are gathered only on the first assignment, inactive ones included, so
            // children added later are never picked up.
            if(images==null)
                images = GetComponentsInChildren<CulledImage>(true);
        }
    }

    void OnDestroy()
    {
        if (CullingParent != null)
            CullingParent.RemoveCulledItem(this);
    }

    public void GetWorldCorners(Vector3[] corners)
    {
        if (_transform == null)
            _transform = (RectTransform)transform;

        _transform.GetWorldCorners(corners);
    }

    public void SetVisibility(bool visible)
    {
        // This throws if CullingParent was never set, because images stays null until then.
        for(int i=0; i<images.Length; i++)
            images[i].SetVisibility(visible);
    }
}
