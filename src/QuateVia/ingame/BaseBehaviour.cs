/*
 * Base for trial behaviour scripts: Awake finds the BaseTrialGame on the same GameObject, stores
 * it in baseModule, and throws if there is none.
 */
namespace QuateVia.ingame {
    using UnityEngine;
    using System;

    public abstract class BaseBehaviour : MonoBehaviour {

        protected BaseTrialGame baseModule;

        protected virtual void Awake() {
            baseModule = GetComponent<BaseTrialGame>();
            if (baseModule == null) {
                throw new Exception("Behaviour script must be attached to a GameObject with a BaseTrialGame based GameModule");
            }
        }
    }
}
