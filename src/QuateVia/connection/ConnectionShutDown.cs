/*
 * Holds weak references to registered server connections and, when its object is destroyed, shuts
 * them down in three passes: stop every queue, wait for every connection's calls to finish, then
 * call ShutDown on each. Separate passes let all queues stop before any wait blocks.
 * DontDestroyOnLoad keeps the component across scene loads, so the shutdown runs only when the
 * object itself is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.connection
{
    public class ConnectionShutDown : MonoBehaviour
    {
        /// <summary>
        /// Weak references do not keep connections alive; entries whose target has been collected
        /// are skipped in each pass.
        /// </summary>
        private List<WeakReference> connections;

        void Start()
        {
            DontDestroyOnLoad(this);
        }

        public void RegisterConnection(GraphoServerConnection connection)
        {
            if (connections == null)
            {
                // Created on the first registration, so OnDestroy does nothing if no connection
                // was ever registered.
                connections = new List<WeakReference>(); 
            }
            connections.Add(new WeakReference(connection));
        }

        private void OnDestroy()
        {
            if (connections != null)
            {
                foreach (WeakReference reference in connections)
                {
                    if (reference != null && reference.IsAlive && reference.Target != null)
                    {

                        GraphoServerConnection connection = (GraphoServerConnection)reference.Target;
                        connection.ShutDownQueue();
                    }
                }
                foreach (WeakReference reference in connections)
                {
                    if (reference != null && reference.IsAlive && reference.Target != null)
                    {

                        GraphoServerConnection connection = (GraphoServerConnection)reference.Target;
                        connection.WaitUntilAllCallsFinish();
                    }
                }
                foreach (WeakReference reference in connections)
                {
                    if (reference != null && reference.IsAlive && reference.Target != null)
                    {

                        GraphoServerConnection connection = (GraphoServerConnection)reference.Target;
                        connection.ShutDown();
                    }
                }
                connections.Clear();
            }
        }
    }
}
