using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// One camera and avatar placement inside an additive background scene; the trial game picks one at random.
    /// </summary>
    public class ScenePositions : MonoBehaviour
    {
        /// <summary>
        /// This class holds scene references only and runs no code of its own.
        /// </summary>
        public Camera sceneCamera;
        public Transform cameraPos;
        public Transform avatarPos;
        public bool reparentAvatar;
        public GameObject backgroundObject;
        public GameObject extraProps;
    }
}
