using UnityEngine;
using System.Collections.Generic;
using System;
using QuateVia.avatar.items;
using QuateVia.avatar;
using UnityEngine.Assertions;

namespace QuateVia.avatar
{
    /// <summary>
    /// When given access to module and the actual inventory activates animates them accordingly.
    /// Also handles swithcing between different inventories such as card inventory or wearable inventory
    /// </summary>
    public class InventoryActivator : MonoBehaviour
    {
        public delegate void InventoryActivationHandler();
        public InventoryHandler inventory;
        public GameObject module;
        public GameObject exitButton;
        public GameObject revertAvatarScaleButton;
        //Objects to enable on inventory activation
        public List<GameObject> enableOnActivation;
        //Objects to enable on deactivation
        public List<GameObject> enableOnDeactivation;
        //Objects to disable on activation
        public List<GameObject> disableOnActivation;
        public List<GameObject> disableOnDeactivation;
        
        public event InventoryActivationHandler InventoryOpenedListeners;
        public event InventoryActivationHandler InventoryClosedListeners;

        /// <summary>
        /// Probability that robot returns control of hiding inventory after robot has taken control over inventory 
        /// </summary>
        public float robotExitButtonRestoreProbability;

        private TestRobotClickable exitButtonRobot;

        /// <summary>
        /// Player avatar that will be used in the inventory
        /// </summary>
        [SerializeField]
        private PlayerAvatar inventoryAvatar;
        /// <summary>
        /// Player avatar that will be used in the module
        /// </summary>
        [SerializeField]
        private PlayerAvatar moduleAvatar;

        public bool IsInventoryOpen
        {
            get
            {
                // Uses activeSelf, so this reports open even when a parent object is inactive.
                return inventory.gameObject.activeSelf;
            }
        }

        public BaseInventory.InventoryTab CurrentTab
        {
            get { return inventory.CurrentTab; }
        }

        /// <summary>
        /// The exit button must carry an ExitInventoryNotifier. The robot starts at the restore
        /// probability, the same value CloseInventory sets.
        /// </summary>
        void Awake()
        {
            //Listen to exit button notifier
            exitButton.GetComponent<ExitInventoryNotifier>().ClickedListeners += HandleInventoryExitButtonClicked;

            GetExitButtonRobot().ClickProbability = robotExitButtonRestoreProbability;
        }

        /// <summary>
        /// Adds the clickable robot on first use and caches it, so every caller shares one
        /// component.
        /// </summary>
        TestRobotClickable GetExitButtonRobot()
        {
            if(exitButtonRobot == null)
            {
                exitButtonRobot = exitButton.AddOrGetComponent<TestRobotClickable>();
            }
            return exitButtonRobot;
        }

        void Start()
        {
            if(moduleAvatar == null)
            {
                Debug.LogWarning("No module avatar");
            }

            if(inventoryAvatar == null)
            {
                Debug.LogWarning("No inventory avatar");
            }
        }

        void HandleInventoryExitButtonClicked()
        {
            CloseInventory();
        }

        /// <summary>
        /// Closes the inventory and enables module. Also returns the given player avatar to the module
        /// </summary>
        public void CloseInventory()
        {
            // Puts the robot back to its closed-state probability, undoing the value of 1 that
            // OpenInventory sets.
            GetExitButtonRobot().ClickProbability = robotExitButtonRestoreProbability;

            inventory.gameObject.SetActive(false);
            inventory.infoPanelSwitcher.colorChooser.SetActive(false);

            SetObjectsActive(enableOnDeactivation, true);
            SetObjectsActive(disableOnDeactivation, false);

            // Re-enables scaling transitions that OpenInventory turned off.
            var scaler = FindObjectOfType<TimedAvatarScaler>();
            if (scaler)
            {
                scaler.DoTransitions = true;
                if (revertAvatarScaleButton != null)
                {
                    revertAvatarScaleButton.SetActive(true);
                }
            }
            // The module is active before the closed listeners run. The avatar settings are copied
            // back only after those listeners return.
            module.SetActive(true);
            if (InventoryClosedListeners != null)
            {
                InventoryClosedListeners();
            }
            //Return player avatar to module
            if (moduleAvatar != null && inventoryAvatar != null)
            {
                moduleAvatar.playerAvatarSettings = inventoryAvatar.playerAvatarSettings;
            }
        }

        public void OpenInventory(string tabName)
        {
            // The match is case-insensitive, so "cards" works. An unknown name throws, and "None"
            // is accepted.
            OpenInventory((BaseInventory.InventoryTab)Enum.Parse(typeof(BaseInventory.InventoryTab), tabName, true));
        }

        private static void SetObjectsActive(IList<GameObject> objects, bool active)
        {
            if (objects != null)
            {
                foreach (GameObject g in objects)
                {
                    if (g != null)
                    {
                        g.SetActive(active);
                    }
                }
            }
        }

        /// <summary>
        /// Opens inventory on the given tab and disables module. Also sets the given player avatar as module avatar
        /// </summary>
        /// <param name="tab">Inventory tab to activate</param>
        public void OpenInventory(BaseInventory.InventoryTab tab)
        {
            // When the inventory is already open, only the tab switches. The activation steps and
            // InventoryOpenedListeners are skipped.
            if (IsInventoryOpen)
            {
                inventory.CurrentTab = tab;
                return;
            }

            // While the inventory is open, the robot always clicks the exit button.
            GetExitButtonRobot().ClickProbability = 1;

            SetObjectsActive(enableOnActivation, true);
            SetObjectsActive(disableOnActivation, false);
            if (revertAvatarScaleButton != null)
            {
                revertAvatarScaleButton.SetActive(false);
            }

            //Set the player avatar in use on module as inventory avatar
            if (moduleAvatar != null && inventoryAvatar != null)
            {
                // Hands the module avatar's settings to the inventory avatar. CloseInventory
                // copies them back the other way.
                inventoryAvatar.playerAvatarSettings = moduleAvatar.playerAvatarSettings;
            }
            // Stops scaling and cancels any running transition so the avatar does not scale while
            // in the inventory.
            var scaler = FindObjectOfType<TimedAvatarScaler>();
            if (scaler)
            {
                scaler.DoTransitions = false;
                scaler.CancelTransitions(true);
            }
            // The inventory is activated before the tab is set and before the listeners fire. The
            // module is turned off last.
            inventory.gameObject.SetActive(true);
            inventory.CurrentTab = tab;
            if (InventoryOpenedListeners != null)
            {
                InventoryOpenedListeners();
            }

            module.SetActive(false);
        }
    }
}
