// Stand-in for Unity Test Tools' integration-test API (IntegrationTest, AssertionComponent, ActionBase/ComparerBase, BoolComparer, IntComparer): results go to the log as the tools report them, and an assertion that fails logs an exception.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Assertions;

namespace UnityTest
{
    public static class IntegrationTest
    {
        public const string passMessage = "IntegrationTest Pass";
        public const string failMessage = "IntegrationTest Fail";

        public static void Pass(GameObject go) => Debug.Log(passMessage + " (" + go.name + ")", go);

        public static void Fail(GameObject go, string reason)
        {
            Debug.Log(failMessage + " (" + go.name + ")", go);
            if (!string.IsNullOrEmpty(reason)) Debug.Log(reason, go);
        }
    }

    /// <summary>
    /// Update is the only check moment this stub has, and AssertionComponent checks only in Update;
    /// in Unity Test Tools, CheckMethod also has other moments, such as Start, FixedUpdate,
    /// LateUpdate and OnDestroy, at which the component checks its action.
    /// </summary>
    [Flags]
    public enum CheckMethod { Update = 1 << 2 }

    // Checks its action at the chosen moments (every repeatEveryFrame frames for Update) while enabled.
    public class AssertionComponent : MonoBehaviour
    {
        public CheckMethod checkMethods;
        public int repeatEveryFrame = 1;
        ActionBase m_Action;
        int m_CheckOnFrame;

        public ActionBase Action
        {
            get => m_Action;
            set { m_Action = value; if (value != null && value.go == null) value.go = gameObject; }
        }

        void Update()
        {
            if ((checkMethods & CheckMethod.Update) == 0 || m_Action == null || Time.frameCount < m_CheckOnFrame) return;
            m_CheckOnFrame = Time.frameCount + Math.Max(1, repeatEveryFrame);
            if (!m_Action.Compute())
                Debug.LogException(new AssertionException(m_Action.GetFailureMessage(), "(" + name + ")"), this);
        }
    }

    public abstract class ActionBase : ScriptableObject
    {
        public GameObject go;
        public string thisPropertyPath = "";
        protected object m_ObjVal;

        public bool Compute()
        {
            m_ObjVal = Resolve(go, thisPropertyPath);
            return Compute(m_ObjVal);
        }

        protected abstract bool Compute(object objValue);

        public virtual string GetFailureMessage() => GetType().Name + " assertion failed.\n" + go?.name + "." + thisPropertyPath + " failed. Value: " + m_ObjVal;

        // "Component.member.member": the component is found by its class or a base class name; without one the path starts at the GameObject.
        protected static object Resolve(GameObject go, string path)
        {
            string[] parts = path.Split('.');
            object value = go;
            int first = 0;
            foreach (var c in go.GetComponents<Component>())
            {
                for (Type t = c.GetType(); t != null && value == (object)go; t = t.BaseType)
                    if (t.Name == parts[0]) { value = c; first = 1; }
            }
            for (int i = first; i < parts.Length && value != null; i++)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
                Type type = value.GetType();
                PropertyInfo p = type.GetProperty(parts[i], flags);
                FieldInfo f = p == null ? type.GetField(parts[i], flags) : null;
                if (p == null && f == null) throw new ArgumentException("No member '" + parts[i] + "' on " + type.Name + " (path " + path + ")");
                value = p != null ? p.GetValue(value) : f.GetValue(value);
            }
            return value;
        }
    }

    public abstract class ComparerBase : ActionBase
    {
        /// <summary>
        /// This stub offers only two choices; Unity Test Tools' ComparerBase also has
        /// CompareToNull.
        /// </summary>
        public enum CompareToType { CompareToObject, CompareToConstantValue }

        public CompareToType compareToType = CompareToType.CompareToObject;
        public GameObject other;
        public string otherPropertyPath = "";
        protected object m_ObjOtherVal;

        public abstract object ConstValue { get; set; }

        protected override bool Compute(object objValue)
        {
            m_ObjOtherVal = compareToType == CompareToType.CompareToObject ? Resolve(other, otherPropertyPath) : ConstValue;
            return Compare(objValue, m_ObjOtherVal);
        }

        protected abstract bool Compare(object a, object b);

        public override string GetFailureMessage() => base.GetFailureMessage() + " Expected: " + m_ObjOtherVal;
    }

    public abstract class ComparerBaseGeneric<T> : ComparerBase
    {
        public T constantValueGeneric;

        public override object ConstValue { get => constantValueGeneric; set => constantValueGeneric = (T)value; }

        protected override bool Compare(object a, object b) => Compare((T)a, (T)b);
        protected abstract bool Compare(T a, T b);
    }

    public class BoolComparer : ComparerBaseGeneric<bool>
    {
        protected override bool Compare(bool a, bool b) => a == b;
    }

    public class IntComparer : ComparerBaseGeneric<int>
    {
        public enum CompareType { Equal, NotEqual, Greater, GreaterOrEqual, Less, LessOrEqual }

        public CompareType compareType;

        protected override bool Compare(int a, int b)
        {
            switch (compareType)
            {
                case CompareType.Equal: return a == b;
                case CompareType.NotEqual: return a != b;
                case CompareType.Greater: return a > b;
                case CompareType.GreaterOrEqual: return a >= b;
                case CompareType.Less: return a < b;
                default: return a <= b;
            }
        }
    }
}
