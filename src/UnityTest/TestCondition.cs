namespace UnityTest
{
    using UnityEngine;

    /**
     A condition a ConditionalTest waits for before it passes.
     */
    public abstract class TestCondition : MonoBehaviour
    {
        /// <summary>
        /// Read repeatedly; once it turns true the waiting test may finish.
        /// </summary>
        public abstract bool IsReadyToEnd { get; }
    }
}
