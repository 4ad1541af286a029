// Stand-in for the Unity engine (UnityEngine): MonoBehaviour messages, coroutines and invokes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines and timed invokes for MonoBehaviour are kept in the static Scene lists, which
    /// Host.RunFrame advances each frame. Scene also finds message methods by reflection, sends
    /// them, wakes and destroys objects, and clones hierarchies. StartCoroutine runs a routine at
    /// once up to its first waiting yield, and later steps happen once per frame after Update.
    /// Stopping a coroutine only marks it done, and RunFrame drops it from the list later.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int m_DoneFrame;

        public virtual bool isDone
        {
            get { return Time.frameCount >= m_DoneFrame; }
        }

        /// <summary>
        /// This is only ever 0 or 1 here, whereas Unity reports intermediate progress while an
        /// operation runs.
        /// </summary>
        public float progress
        {
            get { return isDone ? 1f : 0f; }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal string m_Method;
        internal IEnumerator m_Routine;
        internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        object m_Wait;
        int m_WaitFrame;
        float m_WaitTime;

        internal bool Ready
        {
            get
            {
                if (m_Wait is WaitForSeconds)
                    return Time.time >= m_WaitTime;
                if (m_Wait is AsyncOperation)
                    return ((AsyncOperation)m_Wait).isDone;
                if (m_Wait is Coroutine)
                    return ((Coroutine)m_Wait).m_Done;
                return Time.frameCount > m_WaitFrame;
            }
        }

        // Runs until the next yield that waits; a yielded IEnumerator runs nested until it ends.
        internal void Step()
        {
            while (m_Stack.Count > 0 && !m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool bMoved;
                try
                {
                    bMoved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (!bMoved)
                {
                    m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    m_Stack.Push((IEnumerator)y);
                    continue;
                }
                m_Wait = y;
                m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds)
                    m_WaitTime = Time.time + ((WaitForSeconds)y).m_Seconds;
                return;
            }
            m_Done = true;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        /// <summary>
        /// There is no check that the object is active: Unity refuses to start a coroutine on an
        /// inactive GameObject and logs an error, but here the routine starts and runs to its first
        /// yield, and RunFrame ends it before its next step.
        /// </summary>
        Coroutine StartCoroutine(IEnumerator routine, string strMethod)
        {
            Coroutine co = new Coroutine();
            co.m_Owner = this;
            co.m_Method = strMethod;
            co.m_Routine = routine;
            co.m_Stack.Push(routine);
            Scene.Coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo mi = Scene.FindMethod(GetType(), methodName);
            if (mi == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = mi.GetParameters().Length == 0 ? null : new object[] { value };
            return StartCoroutine((IEnumerator)mi.Invoke(this, args), methodName);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in Scene.Coroutines)
            {
                if (co.m_Owner == (object)this && co.m_Method == methodName)
                    co.m_Done = true;
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Scene.Coroutines)
            {
                if (co.m_Owner == (object)this && co.m_Routine == routine)
                    co.m_Done = true;
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.m_Done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in Scene.Coroutines)
            {
                if (co.m_Owner == (object)this)
                    co.m_Done = true;
            }
        }

        public void Invoke(string methodName, float time)
        {
            Scene.Invokes.Add(new Scene.InvokeEntry { Owner = this, Method = methodName, Next = Time.time + time, Rate = 0 });
        }

        /// <summary>
        /// A repeatRate of zero or less is accepted here, and RunFrame then calls the method once,
        /// whereas Unity throws when the repeat rate is not above a small minimum.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Scene.Invokes.Add(new Scene.InvokeEntry { Owner = this, Method = methodName, Next = Time.time + time, Rate = repeatRate });
        }

        public bool IsInvoking(string methodName)
        {
            return Scene.Invokes.Exists(e => e.Owner == (object)this && e.Method == methodName);
        }

        public bool IsInvoking()
        {
            return Scene.Invokes.Exists(e => e.Owner == (object)this);
        }

        public void CancelInvoke()
        {
            Scene.Invokes.RemoveAll(e => e.Owner == (object)this);
        }

        public void CancelInvoke(string methodName)
        {
            Scene.Invokes.RemoveAll(e => e.Owner == (object)this && e.Method == methodName);
        }
    }

    /// <summary>
    /// The loaded scene: root objects, running coroutines, invokes and pending destroys.
    /// </summary>
    internal static class Scene
    {
        internal class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Next;
            public float Rate;
        }

        internal static List<GameObject> Roots = new List<GameObject>();
        internal static List<Coroutine> Coroutines = new List<Coroutine>();
        internal static List<InvokeEntry> Invokes = new List<InvokeEntry>();
        internal static List<KeyValuePair<Object, float>> PendingDestroy = new List<KeyValuePair<Object, float>>();
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal static void Clear()
        {
            Roots.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            PendingDestroy.Clear();
        }

        internal static MethodInfo FindMethod(Type type, string strName)
        {
            string key = type.FullName + ":" + strName;
            MethodInfo mi;
            if (methods.TryGetValue(key, out mi))
                return mi;
            for (Type t = type; t != null && mi == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == strName && m.GetParameters().Length <= 1)
                    {
                        mi = m;
                        break;
                    }
                }
            }
            methods[key] = mi;
            return mi;
        }

        internal static bool Call(Component c, string strName, object value)
        {
            MethodInfo mi = FindMethod(c.GetType(), strName);
            if (mi == null)
                return false;
            try
            {
                mi.Invoke(c, mi.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static void Send(GameObject go, string strName, object value, bool bRequire)
        {
            bool bFound = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour && !c.m_Destroyed)
                    bFound |= Call(c, strName, value);
            }
            if (!bFound && bRequire)
                Debug.LogError("SendMessage " + strName + " has no receiver!");
        }

        internal static void Awake(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.m_Awoken)
                return;
            mb.m_Awoken = true;
            // Only Awake is sent here; in Unity, OnEnable follows Awake for an enabled behaviour
            // on an active object.
            Call(mb, "Awake", null);
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (Component c in go.m_Components.ToArray())
                Awake(c);
            foreach (Transform t in go.transform.m_Children.ToArray())
                AwakeTree(t.gameObject);
        }

        internal static List<GameObject> AllObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in Roots.ToArray())
                Walk(root, list);
            return list;
        }

        static void Walk(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform t in go.transform.m_Children)
                Walk(t.gameObject, list);
        }

        internal static void Collect<T>(GameObject go, bool bInactive, List<T> list)
        {
            if (!bInactive && !go.activeInHierarchy)
                return;
            foreach (Component c in go.m_Components)
            {
                if (!c.m_Destroyed && c is T)
                    list.Add((T)(object)c);
            }
            foreach (Transform t in go.transform.m_Children)
                Collect(t.gameObject, bInactive, list);
        }

        internal static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in AllObjects())
            {
                foreach (Component c in go.m_Components)
                {
                    if (c is MonoBehaviour)
                        list.Add((MonoBehaviour)c);
                }
            }
            return list;
        }

        internal static void DoDestroy(Object obj)
        {
            if (Object.IsNull(obj))
                return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform t in go.transform.m_Children.ToArray())
                    DoDestroy(t.gameObject);
                foreach (Component c in go.m_Components.ToArray())
                    DestroyComponent(c);
                Transform p = go.transform.m_Parent;
                if (p != null)
                    p.m_Children.Remove(go.transform);
                Roots.Remove(go);
                go.m_Destroyed = true;
                return;
            }
            Component comp = obj as Component;
            // Destroying a Transform destroys its whole GameObject here, whereas Unity refuses,
            // logs an error and tells the caller to destroy the GameObject instead.
            if (comp is Transform)
            {
                DoDestroy(comp.gameObject);
                return;
            }
            if (comp != null)
            {
                DestroyComponent(comp);
                comp.m_GameObject.m_Components.Remove(comp);
                return;
            }
            obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            // Sends OnDestroy without the OnDisable that Unity sends first to an enabled behaviour
            // on an active object.
            if (mb != null && mb.m_Awoken)
                Call(mb, "OnDestroy", null);
            c.m_Destroyed = true;
        }

        /// <summary>
        /// Clones a hierarchy; a field of a cloned component that points into the original
        /// hierarchy points into the clone.
        /// </summary>
        internal static GameObject Clone(GameObject src)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> pairs = new List<Component>();
            GameObject dst = CloneTree(src, map, pairs);
            dst.name = src.name + "(Clone)";
            for (int i = 0; i < pairs.Count; i += 2)
                CopyFields(pairs[i], pairs[i + 1], map);
            AwakeTree(dst);
            return dst;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<Component> pairs)
        {
            GameObject dst = new GameObject(src.name);
            dst.m_Active = src.m_Active;
            dst.tag = src.tag;
            map[src] = dst;
            Transform st = src.transform, dt = dst.transform;
            map[st] = dt;
            pairs.Add(st);
            pairs.Add(dt);
            for (int i = 1; i < src.m_Components.Count; i++)
            {
                Component c = src.m_Components[i];
                Component n = (Component)Activator.CreateInstance(c.GetType());
                n.m_GameObject = dst;
                dst.m_Components.Add(n);
                map[c] = n;
                pairs.Add(c);
                pairs.Add(n);
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                Roots.Remove(cc);
                cc.transform.m_Parent = dt;
                dt.m_Children.Add(cc.transform);
            }
            return dst;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050
                    if (f.IsNotSerialized || f.IsInitOnly)
                        continue;
#pragma warning restore SYSLIB0050
                    // Engine components keep all their state; game scripts their serialized fields.
                    if (t.Assembly != engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    // A field holding an instance of a plain class that is not an Object is shared
                    // by reference between the original and the clone, whereas Unity's Instantiate
                    // gives the clone its own serialized copy.
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if ((object)o != null)
            {
                Object n;
                return map.TryGetValue(o, out n) ? n : o;
            }
            Array arr = value as Array;
            if (arr != null)
            {
                Array copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }
}
