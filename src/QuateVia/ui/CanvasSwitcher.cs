/*
 * Moves its object under one of three named canvases inside the scene's uGUI holder: ModalCanvas
 * for modal objects, otherwise OverlayCanvas or Canvas. This happens on Start and on every later
 * enable. Modal objects are registered with GUIHandler, and can register DismissModal as the
 * click-outside listener. Disabling a modal object ends the current modal. Without a holder, the
 * object goes under a root object named "uGUI Canvas", which is created if missing together with a
 * raycaster, a resolution component and, if none exists, an event system.
 */
using UnityEngine;

namespace QuateVia.ui
{
    public class CanvasSwitcher : MonoBehaviour
    {
        public delegate void CanvasChangedHandler();

        public event CanvasChangedHandler CanvasChangedListeners;

        [Tooltip("Set true to use the overlay canvas, false uses the normal canvas rendered by GUICamera.")]
        public bool isOverlay = true;

        [Tooltip("Set true to make this a modal object (other canvases will be non-interactable).")]
        public bool makeModal = false;

        [Tooltip("If true, modal object will be deactivated when user clicks outside it's bounds (affects modal only).")]
        public bool deactivateWhenClickedOutside = false;

        [Tooltip("If true, the object will force the overlay canvas to be actually renderer as an overlay (it might be set to screen space GUI camera).")]
        public bool forceOverlay = false;

        /// <summary>
        /// Unity calls OnEnable before Start on first activation, so Init waits for Start. Later
        /// re-enables run Init from OnEnable.
        /// </summary>
        private bool started = false;

        void Start()
        {
            started = true;
            Init();
        }

        void OnEnable()
        {
            Init();
        }

        private void Init()
        {
            if (!started)
            {
                return;
            }

            GameObject uGUIHolder = GUIHandler.FindUGUIHolder();

            var moved = MoveToCorrectCanvas(uGUIHolder);
            // Modal registration happens only when MoveToCorrectCanvas returned true.
            if (moved && makeModal)
            {
                GUIHandler.BeginModalObject(uGUIHolder, this.gameObject);
                if (deactivateWhenClickedOutside)
                {
                    GUIHandler.AddClickedOutsideModalListener(DismissModal);

                }

            }
        }

        void OnDisable()
        {
            // Skipped after the game has exited. The click-outside listener is removed before the
            // modal is ended.
            if (makeModal && !QuateVia.Game.Exited)
            {
                if (deactivateWhenClickedOutside)
                {
                    GUIHandler.RemoveClickedOutsideModalListener(DismissModal);
                }

                DismissModal();
            }
        }

        public bool MoveToCorrectCanvas(GameObject uGUIHolder)
        {
            if (uGUIHolder)
            {
                Canvas c = null;
                if (makeModal)
                {
                    c = uGUIHolder.transform.FindTransformInChildren("ModalCanvas").GetComponent<Canvas>();
                }
                else
                {
                    if (isOverlay)
                    {
                        c = uGUIHolder.transform.FindTransformInChildren("OverlayCanvas").GetComponent<Canvas>();
                    }
                    else
                    {
                        c = uGUIHolder.transform.FindTransformInChildren("Canvas").GetComponent<Canvas>();
                    }
                }


                // Catches a named child that has no Canvas component.
                if (!c)
                {
                    Debug.LogError("uGUI Holder should contain child objects 'Canvas', 'OverlayCanvas' and 'ModalCanvas'!");
                    return false;
                }

                // Listeners fire before any reparenting, even when the object is already under the
                // target canvas.
                if (CanvasChangedListeners != null)
                {
                    CanvasChangedListeners();
                }

                Transform cTransform = c.transform;

                // An object already under the canvas keeps its place, and the canvas settings
                // below are left as they are.
                if (this.transform.IsChildOf(cTransform))
                {
                    return true;
                }


                // Passing false keeps the local position, rotation and scale instead of the world
                // values.
                transform.SetParent(cTransform, false);

                // The target canvas may be inactive. It is activated so the moved object shows.
                cTransform.gameObject.SetActive(true);


                // A modal canvas still in overlay mode with no camera is switched to render
                // through the GUI camera at plane distance 3, on the GUI sorting layer at order
                // 999. Once switched, the condition no longer holds.
                if (!forceOverlay && makeModal && c.renderMode == RenderMode.ScreenSpaceOverlay && c.worldCamera == null)
                {
                    Camera guiCam = Game.GetGUICamera();

                    if (guiCam != null)
                    {
                        c.planeDistance = 3;
                        c.worldCamera = guiCam;
                        c.renderMode = RenderMode.ScreenSpaceCamera;
                        c.sortingLayerName = "GUI";
                        c.sortingOrder = 999;
                    }
                }


                // forceOverlay returns the canvas to overlay mode, overriding the modal camera
                // setup.
                if(forceOverlay && c.renderMode != RenderMode.ScreenSpaceOverlay)
                { 
                        c.renderMode = RenderMode.ScreenSpaceOverlay;
                }

                return true;
            }

            //Backup if no uGUIHolder is found
            GameObject cObj = GameObject.Find("uGUI Canvas");
            // A root object named "uGUI Canvas" is reused if found and created only when missing.
            if (cObj == null)
            {
                Debug.LogWarning("uGUI Holder was not found, consider adding it to the scene. Creating new canvas..");

                if (makeModal)
                {
                    Debug.LogError("Modal GUI objects are only supported for scenes with the uGUI Holder!");
                }

                cObj = new GameObject("uGUI Canvas");
                Canvas c = cObj.AddComponent<Canvas>();
                c.renderMode = RenderMode.ScreenSpaceOverlay;
                c.pixelPerfect = true;
                cObj.AddComponent<UnityEngine.UI.GraphicRaycaster>();
                cObj.AddComponent<UnityEngine.UI.GraphoResolution>();

                // Any existing EventSystem is reused. Otherwise the GUI/EventSystem prefab from
                // Resources is instantiated under the new canvas.
                UnityEngine.EventSystems.EventSystem existingES = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
                if (!existingES)
                {
                    GameObject eSys = Resources.Load<GameObject>("GUI/EventSystem");
                    GameObject realESys = Instantiate(eSys);
                    realESys.transform.SetParent(cObj.transform, false);
                    existingES = realESys.GetComponent<UnityEngine.EventSystems.EventSystem>();
                }

            }

            if (CanvasChangedListeners != null)
            {
                CanvasChangedListeners();
            }

            Transform cObjTransform = cObj.transform;

            if (this.transform.IsChildOf(cObjTransform))
            {
                return true;
            }

            // Like the holder path, this keeps the local transform values when reparenting.
            this.transform.SetParent(cObjTransform, false);


            return true;
        }

        private void DismissModal()
        {
            //Do not dismiss if the game is exiting, since that causes unity close hand to hang
            if (Game.Exited || Game.Instance.IsLoadingNextModule)
            {
                return;
            }

            GameObject currentModal = GUIHandler.CurrentModalObject;

            if (currentModal != null)
            {
                // Ends and hides GUIHandler's current modal object, whichever object that is.
                GUIHandler.EndModalObject(GUIHandler.CurrentModalObject);
                currentModal.SetActive(false);
            }
        }
    }
}
