/*
 * Collects the message of each error and exception Unity logs between construction and Dispose,
 * through Application.logMessageReceived, so a test can assert that none was logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.Tests
{
    // The errors and exceptions the game logs while it is alive.
    sealed class LoggedErrors : List<string>, IDisposable
    {
        public LoggedErrors()
        {
            Application.logMessageReceived += Collect;
        }

        void Collect(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception) Add(message);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Collect;
        }
    }
}
