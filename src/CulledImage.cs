using System;
using UnityEngine.UI;

[Obsolete]
public class CulledImage : Image {
    // Culled images outside the visible area are not drawn
    public void SetVisibility(bool visible) {
        // Disables only this Image component; the GameObject and its children stay active.
        enabled = visible;
    }
}
