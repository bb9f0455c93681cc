/*
 * Lets an integration test pass only when all of its conditions report ready, while a failure is
 * reported immediately.
 */
namespace UnityTest
{
    using UnityEngine;

    /**
     PASS a test if every defined condition is ready to end.
     */
    public class ConditionalTest : MonoBehaviour
    {
        public TestCondition[] conditions;

        public virtual void Pass()
        {
            bool done = true;
            // A null conditions array counts as all ready.
            if(conditions != null)
            {
                foreach(var cond in conditions)
                {
                    if(cond.IsReadyToEnd == false)
                    {
                        done = false;
                        break;
                    }
                }
            }

            // If any condition is not ready, Pass does nothing, so it can be called again later.
            if(done)
                IntegrationTest.Pass(gameObject);
        }

        public virtual void Fail(string reason)
        {
            IntegrationTest.Fail(gameObject, reason);
        }
    }
}
