/*
 * Base for assertions that pass while a boolean IsValid is true. The comparer reads IsValid on
 * this game object every frame, so subclass getters run each frame and may update their own state
 * as they go.
 */
namespace UnityTest
{
    using UnityEngine;

    public abstract class AssertionTestBoolean : AssertionTest
    {
        #region Validity
        public abstract bool IsValid
        {
            get;
        }
        #endregion
        protected override ComparerBase CreateComparer()
        {
            var comparer = ScriptableObject.CreateInstance<BoolComparer>();
            comparer.ConstValue = true;
            comparer.compareToType = ComparerBase.CompareToType.CompareToConstantValue;
            comparer.go = gameObject;
            comparer.thisPropertyPath = "AssertionTestBoolean.IsValid";

            return comparer;
        }
    }
}
