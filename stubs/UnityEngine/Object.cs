// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and transforms.
// Not a rebuild: it keeps the hierarchy, the messages and Unity's null rule that the game relies on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Objects, GameObjects, components and transforms live in Scene.Roots and keep Unity's rule
    /// that a destroyed object compares equal to null. Destroy is deferred to the end of
    /// Host.RunFrame, and Instantiate clones a whole hierarchy through Scene.Clone. Transforms
    /// apply only the parent's position and scale.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] string m_Name = string.Empty;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool bA = IsNull(a), bB = IsNull(b);
            if (bA || bB)
                return bA && bB;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object o)
        {
            if (o == null)
                return IsNull(this);
            return ReferenceEquals(this, o);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            if (go != null)
                return Scene.Clone(go);
            Component comp = original as Component;
            if (comp != null)
            {
                GameObject clone = Scene.Clone(comp.gameObject);
                return clone.m_Components[comp.gameObject.m_Components.IndexOf(comp)];
            }
            Object copy = (Object)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj))
                return;
            Scene.PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        // Scenes are never unloaded here, so every object already lives on.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_Active = true;
        // A prefab or bundle asset: outside the scene, never awake or updated itself.
        [NonSerialized] internal bool m_Asset;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, whereas a new GameObject in Unity gets a
            // plain Transform, so code testing for RectTransform always finds one.
            RectTransform trans = new RectTransform();
            trans.m_GameObject = this;
            m_Components.Add(trans);
            Scene.Roots.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)m_Components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_Active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_Active || m_Destroyed)
                    return false;
                Transform p = transform.m_Parent;
                return p == null ? !m_Asset : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value)
                return;
            bool bWas = activeInHierarchy;
            m_Active = value;
            // Becoming active sends Awake to components that have not yet been woken but sends no
            // OnEnable, and deactivating sends no OnDisable, unlike Unity.
            if (!bWas && activeInHierarchy)
                Scene.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return transform;
            Component comp = (Component)Activator.CreateInstance(type);
            comp.m_GameObject = this;
            m_Components.Add(comp);
            if (activeInHierarchy)
                Scene.Awake(comp);
            return comp;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type))
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T)
                    list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] arr = GetComponentsInChildren<T>(includeInactive);
            return arr.Length > 0 ? arr[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Scene.Collect(this, includeInactive, list);
            return list.ToArray();
        }

        public void SendMessage(string methodName, object value = null)
        {
            Scene.Send(this, methodName, value, true);
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject root in Scene.Roots.ToArray())
            {
                if (root.name != parts[0] || !root.activeInHierarchy)
                    continue;
                if (parts.Length == 1)
                    return root;
                Transform t = root.transform.Find(name.TrimStart('/').Substring(parts[0].Length + 1));
                if (t != null && t.gameObject.activeInHierarchy)
                    return t.gameObject;
            }
            if (parts.Length == 1)
            {
                foreach (GameObject go in Scene.AllObjects())
                {
                    if (go.name == name && go.activeInHierarchy)
                        return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            // An unknown tag finds nothing and gives null here, unlike Unity, which throws when
            // the tag is not defined in its tag list.
            foreach (GameObject go in Scene.AllObjects())
            {
                if (go.tag == tag && go.activeInHierarchy)
                    return go;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindWithTag(tag);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject.transform; }
        }

        public override string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public Component GetComponent(string type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value = null)
        {
            m_GameObject.SendMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled
        {
            get { return enabled && !m_Destroyed && m_GameObject.activeInHierarchy; }
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Vector3 m_LocalEuler;

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value); }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalEuler; }
            set { m_LocalEuler = value; }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        // Parent's position + parent's scale x local; rotation is stored, not applied.
        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.position + Vector3.Scale(m_Parent.lossyScale, m_LocalPosition); }
            set
            {
                if (m_Parent == null)
                {
                    m_LocalPosition = value;
                    return;
                }
                Vector3 s = m_Parent.lossyScale;
                Vector3 d = value - m_Parent.position;
                m_LocalPosition = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }

        static float Div(float a, float b)
        {
            return b == 0 ? 0 : a / b;
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this)
                return;
            Vector3 vPos = position;
            Vector3 vScale = lossyScale;
            bool bWas = m_GameObject.activeInHierarchy;
            if (m_Parent != null)
                m_Parent.m_Children.Remove(this);
            else
                Scene.Roots.Remove(m_GameObject);
            m_Parent = p;
            if (p != null)
                p.m_Children.Add(this);
            else
                Scene.Roots.Add(m_GameObject);
            if (worldPositionStays)
            {
                Vector3 s = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(vScale.x, s.x), Div(vScale.y, s.y), Div(vScale.z, s.z));
                position = vPos;
            }
            if (!bWas && m_GameObject.activeInHierarchy)
                Scene.AwakeTree(m_GameObject);
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws ArgumentOutOfRangeException from List here, whereas
            // Unity throws a UnityException saying the child is out of bounds.
            return m_Children[index];
        }

        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in cur.m_Children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                    return null;
                cur = next;
            }
            return cur;
        }

        public Transform FindChild(string path)
        {
            return Find(path);
        }

        List<Transform> Siblings
        {
            get { return m_Parent != null ? m_Parent.m_Children : null; }
        }

        public int GetSiblingIndex()
        {
            // A root object always reports 0 here, whereas Unity gives its index among the scene's
            // root objects.
            return Siblings == null ? 0 : Siblings.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // Reordering a root object does nothing here, whereas Unity moves it among the scene's
            // root objects.
            if (Siblings == null)
                return;
            List<Transform> list = Siblings;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(m_Children).GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
    }
}
