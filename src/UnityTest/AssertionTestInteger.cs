/*
 * Base for assertions comparing two integers on the same game object. Each frame, the comparer
 * reads CurrentInteger and ExpectedInteger through property paths and applies the comparison the
 * subclass returns from Type.
 */
namespace UnityTest
{
    using System;

    using UnityEngine;
    using QuateVia.ingame;

    public abstract class AssertionTestInteger : AssertionTest
    {
        #region Validity

        /// <summary>
        /// Keeps the comparer handed to the assertion component.
        /// </summary>
        IntComparer lastComparer;

        public abstract int ExpectedInteger
        {
            get;
        }

        public abstract int CurrentInteger
        {
            get;
        }

        protected abstract IntComparer.CompareType Type
        {
            get;
        }
        #endregion
        protected override ComparerBase CreateComparer()
        {
            lastComparer = ScriptableObject.CreateInstance<IntComparer>();
            lastComparer.compareToType = ComparerBase.CompareToType.CompareToObject;
            lastComparer.other = gameObject;
            lastComparer.go = gameObject;
            lastComparer.otherPropertyPath = "AssertionTestInteger.ExpectedInteger";
            lastComparer.thisPropertyPath = "AssertionTestInteger.CurrentInteger";
            // Type is read once, when the comparer is built.
            lastComparer.compareType = Type;

            return lastComparer;
        }
    }
}
