using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// Finds a descendant (at any depth, active or not) by name.
    /// </summary>
    public static Transform FindTransformInChildren(this Transform transform, string name)
    {
        // Depth first: a match deep under an earlier child wins over a direct child that comes
        // later.
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.name == name)
            {
                return child;
            }

            Transform found = child.FindTransformInChildren(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds an active descendant by name, skipping inactive objects (such as ones deactivated before being destroyed).
    /// </summary>
    public static Transform FindNotInActive(this Transform transform, string name)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            // activeSelf is checked, so an inactive child hides its whole subtree, including
            // active descendants.
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            if (child.name == name)
            {
                return child;
            }

            Transform found = child.FindNotInActive(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the component on the transform or its nearest ancestor, active or not.
    /// </summary>
    public static T GetComponentUpwards<T>(this Transform transform) where T : Component
    {
        // The transform's own components are checked before any parent's.
        for (Transform current = transform; current != null; current = current.parent)
        {
            T component = current.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }
}
