// Stand-in for small UnityEngine modules: UnityEngine.Assertions.Assert and UnityEngine.Analytics (calls recorded in the log only).
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(message + (userMessage != null ? "\n" + userMessage : "")) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = false;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(message + (userMessage != null ? "\n" + userMessage : ""));
        }

        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
    }
}

namespace UnityEngine.Analytics
{
    public enum Gender { Male = 0, Female = 1, Unknown = 2 }
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2 }

    public static class Analytics
    {
        /// <summary>
        /// Returns Ok for every call. Unity's result can instead report that analytics is not
        /// initialized or is disabled.
        /// </summary>
        public static AnalyticsResult SetUserId(string userId) { Debug.Log("[analytics] user " + userId); return AnalyticsResult.Ok; }
        public static AnalyticsResult SetUserGender(Gender gender) { Debug.Log("[analytics] gender " + gender); return AnalyticsResult.Ok; }
    }
}
