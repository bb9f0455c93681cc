using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Net.Sockets;
using static QuateVia.Ekapeli;

namespace QuateVia.connection
{
    internal class CheckConnection : MonoBehaviour
    {
        private static CheckConnection connectionChecker;

        private WaitForSeconds waitFor;
        /// <summary>
        /// Starts true, so the getter reports the internet as reachable until the first poll has
        /// run.
        /// </summary>
        private bool internetReachable = true;

        void Start()
        {
            // One WaitForSeconds instance is reused on every pass of the loop, so polling once a
            // second allocates nothing per pass.
            waitFor = new WaitForSeconds(1);
            StartCoroutine(verifyConnection());
        }


        // Continiously check, because the plugin EkapeliInstance is running
        // ini the background and keeps the information to itself.
        // When starting ShutDown can take time and that breaks the game.
        // Better to keep the information at a managed location and 
        // requesting that information when needed.
        private IEnumerator verifyConnection()
        {
            // Polling stops for good once the game has exited. After that the last polled value
            // stays cached.
            while (!Game.Exited)
            {
                internetReachable = EkapeliInstance.InternetReachable();
                yield return waitFor;
            }
        }

        internal static bool InternetReachable
        {
            get
            {
                // Before Init has added the component, the connection is assumed reachable.
                if (connectionChecker != null)
                {
                    return connectionChecker.internetReachable;
                }
                return true;
            }
        }

        internal static void Init()
        {
            // Repeated calls add no second component.
            if (connectionChecker == null)
            {
                connectionChecker = Game.PersistentObject.AddComponent<CheckConnection>();
            }
        }
    }
}
