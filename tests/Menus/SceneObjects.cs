using UnityEngine;

namespace QuateVia.Tests
{
    // The objects of a scene or prefab as the tests build them: named UI children under a parent, the main camera.
    static class SceneObjects
    {
        public static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            // With worldPositionStays false the child keeps its local placement under the parent,
            // not its world one.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        // The scene's orthographic main camera, looking at the origin (72 px a world unit on the 1280 x 720 screen).
        public static Camera MainCamera()
        {
            GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            // At z = -10 the origin lies in front of the camera.
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            return camera;
        }
    }
}
