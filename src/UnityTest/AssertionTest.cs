/*
 * Base for integration assertions checked every frame. Start attaches an AssertionComponent that
 * evaluates the subclass's comparer on every Update, but leaves it disabled. A coroutine then
 * waits frame by frame for the trial game module to exist and calls ModuleLoaded, which enables
 * the component. Subclasses that override ModuleLoaded must call the base to turn checking on.
 */
namespace UnityTest
{
    using System;
    using System.Collections;

    using UnityEngine;

    using QuateVia;

    public abstract class AssertionTest : MonoBehaviour
    {
        QuateVia.ingame.BaseTrialGame _module;

        public QuateVia.ingame.BaseTrialGame Module
        {
            get
            {
                if(_module == null)
                {
                    // Looked up on each access until found, then cached.
                    _module = GameModule.FindModule<QuateVia.ingame.BaseTrialGame>();
                }
                return _module;
            }
        }

        AssertionComponent assertionComponent;

        public virtual void ModuleLoaded()
        {
            // Needs Start to have created the component first; the coroutine started at the end of
            // Start keeps that order.
            assertionComponent.enabled = true;
        }

        protected abstract ComparerBase CreateComparer();

        void ApplyAssertionComponent()
        {
            assertionComponent = gameObject.AddComponent<AssertionComponent>();

            assertionComponent.checkMethods = CheckMethod.Update;
            assertionComponent.repeatEveryFrame = 1;
            assertionComponent.Action = CreateComparer();

            // Disabled so nothing is checked before the module exists.
            assertionComponent.enabled = false;
        }

        protected virtual void Start()
        {
            ApplyAssertionComponent();


            StartCoroutine(PollModuleLoading());
        }

        IEnumerator PollModuleLoading()
        {
            while(Module == null)
                yield return null;

            ModuleLoaded();
        }
    }
}
