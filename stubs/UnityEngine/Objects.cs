// Stand-in for the Unity engine, which cannot run here: objects, components and their lifecycle,
// with only the members that the game's scripts, the other stand-ins and the host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        private string m_Name;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = a, aliveB = b;
            return aliveA && aliveB ? ReferenceEquals(a, b) : aliveA == aliveB;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object obj ? this == obj : other == null && !this;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            Engine.s_Doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.m_Kept = true;
        }

        /// <summary>
        /// Unlike Unity, which clones any object and places the copy at the given pose, this stub
        /// ignores position and rotation and rebuilds the object by calling the original
        /// GameObject's builder.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = null;
            Engine.Build(delegate { copy = ((GameObject)original).m_Builder(); });
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectsOfType(typeof(T)).FirstOrDefault();
        }

        /// <summary>
        /// Only components of active objects are searched, so asking for GameObject or an asset
        /// type gives an empty array here, unlike Unity.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Component> found = Engine.s_Objects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.m_Components).Where(type.IsInstanceOfType).ToList();
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                array.SetValue(found[i], i);
            }
            return (Object[])array;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        internal bool m_Kept;
        internal Func<GameObject> m_Builder;

        internal GameObject(string name, Func<GameObject> builder)
        {
            this.name = name;
            m_Builder = builder;
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponent(typeof(Transform));
            Engine.s_Objects.Add(this);
            if (Engine.s_Made != null)
            {
                Engine.s_Made.Add(this);
            }
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return (Transform)m_Components[0]; }
        }

        public bool activeSelf
        {
            get { return m_Active; }
        }

        public bool activeInHierarchy
        {
            get { return m_Active && !m_Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            m_Active = value;
            // Deactivating only ends the coroutines of the object and its children; Unity also
            // calls OnDisable on their behaviours, which this stub never does.
            if (was && !value)
            {
                foreach (Component c in GetComponentsInChildren<Component>(true))
                {
                    Engine.EndRoutines(c);
                }
            }
            else if (!was && activeInHierarchy && Engine.s_Made == null)
            {
                foreach (Component c in GetComponentsInChildren<Component>(false))
                {
                    if (c is MonoBehaviour mb && mb.m_Awoken && mb.enabled)
                    {
                        Engine.Call(mb, "OnEnable");
                    }
                    else
                    {
                        Engine.Wake(c);
                    }
                }
            }
        }

        public T GetComponent<T>()
        {
            return m_Components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!m_Components.Any(required.m_Type.IsInstanceOfType))
                {
                    AddComponent(required.m_Type);
                }
            }
            Component component = (Component)Activator.CreateInstance(type);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (Engine.s_Made == null && activeInHierarchy)
            {
                Engine.Wake(component);
            }
            return component;
        }

        internal T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return new T[0];
            }
            return m_Components.OfType<T>()
                .Concat(transform.m_Children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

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

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            if (parent != null)
            {
                parent.m_Children.Remove(this);
            }
            parent = newParent;
            if (newParent != null)
            {
                newParent.m_Children.Add(this);
            }
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            // Only enabling calls OnEnable, and only on an awoken MonoBehaviour whose object is
            // active in the hierarchy; disabling calls no OnDisable, unlike Unity.
            set
            {
                bool was = m_Enabled;
                m_Enabled = value;
                if (!was && value && this is MonoBehaviour mb && mb.m_Awoken && gameObject.activeInHierarchy)
                {
                    Engine.Call(mb, "OnEnable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.s_Routines.Add(coroutine);
            coroutine.MoveNext();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.m_Done = true;
        }

        public void Invoke(string methodName, float time)
        {
            Engine.s_Invokes.Add(new Engine.Invocation { m_Owner = this, m_Method = methodName, m_Time = Time.time + time });
        }

        public void CancelInvoke(string methodName)
        {
            Engine.s_Invokes.RemoveAll(i => i.m_Owner == this && i.m_Method == methodName);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type;

        public RequireComponent(Type requiredComponent)
        {
            m_Type = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
