// Stand-in for the Unity engine: objects, components and the transform hierarchy. A GameObject
// made with new is a template, like a prefab asset; Instantiate copies it into the running scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // == is overloaded for destroyed objects only; Equals stays by reference, as lists need.
#pragma warning disable CS0660, CS0661
    public class Object
    {
        public virtual string name { get; set; }

        internal virtual bool IsDestroyed => false;

        /// <summary>
        /// A destroyed object compares equal to null, as in Unity.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            var aNull = a is null || a.IsDestroyed;
            var bNull = b is null || b.IsDestroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original)
            where T : Object
        {
            var template = (GameObject)(Object)original;
            return Instantiate(original, template.transform.position, template.transform.rotation);
        }

        /// <summary>
        /// Copies a template with its children into the scene and wakes every behaviour on it.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation)
            where T : Object
        {
            var clone = ((GameObject)(Object)original).Clone(null);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            Engine.Add(clone);
            return (T)(Object)clone;
        }

        /// <summary>
        /// Takes effect at the end of the frame, with the object's children.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj as GameObject ?? ((Component)obj).gameObject);
        }

        /// <summary>
        /// Every live component of type T in the scene.
        /// </summary>
        public static T[] FindObjectsOfType<T>()
            where T : Component
        {
            return Engine.Components<T>(Engine.Objects).ToArray();
        }
    }
#pragma warning restore CS0660, CS0661

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool Destroyed;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
            Components.Add(transform);
        }

        public Transform transform { get; }

        internal override bool IsDestroyed => Destroyed;

        public T AddComponent<T>()
            where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// The object itself first, then its children depth first.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            return Hierarchy().SelectMany(o => o.Components).OfType<T>().FirstOrDefault();
        }

        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            foreach (var child in transform.Children.SelectMany(c => c.gameObject.Hierarchy()))
            {
                yield return child;
            }
        }

        /// <summary>
        /// Copies the children and each component's public fields; the rest starts as new.
        /// </summary>
        internal GameObject Clone(Transform parent)
        {
            var clone = new GameObject(name);
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            if (parent != null)
            {
                clone.transform.Parent = parent;
            }
            foreach (var component in Components.Skip(1))
            {
                var copy = clone.AddComponent(component.GetType());
                foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    field.SetValue(copy, field.GetValue(component));
                }
            }
            foreach (var child in transform.Children)
            {
                child.gameObject.Clone(clone.transform);
            }
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public Transform transform => gameObject.transform;

        internal override bool IsDestroyed => gameObject.Destroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    /// <summary>
    /// Position and rotation relative to the parent; there is no scale.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform m_parent;

        internal Transform(GameObject owner)
        {
            gameObject = owner;
            localRotation = Quaternion.identity;
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; }

        /// <summary>
        /// Setting it keeps the world pose.
        /// </summary>
        public Transform parent
        {
            get => m_parent;
            set
            {
                var worldPosition = position;
                var worldRotation = rotation;
                Parent = value;
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        internal Transform Parent
        {
            set
            {
                m_parent?.Children.Remove(this);
                m_parent = value;
                m_parent?.Children.Add(this);
            }
        }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + m_parent.rotation * localPosition;
            set => localPosition = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Transform GetChild(int index) => Children[index];

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        /// <summary>
        /// Runs to the first yield now; the rest resumes in later frames.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }
}
