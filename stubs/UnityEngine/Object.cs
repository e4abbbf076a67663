// Plain stand-in for the Unity engine: objects, components, the hierarchy, cloning and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

#pragma warning disable CS0660, CS0661 // Unity's == treats a destroyed object as null; equality stays by reference.

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        internal bool IsDestroyed;

        public virtual string name { get; set; }

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static bool operator ==(Object a, Object b) =>
            a is null || a.IsDestroyed ? b is null || b.IsDestroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object exists) => exists != null;

        // Clones the whole hierarchy of the original and returns the clone's counterpart of the original.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            // A null original ends in a NullReferenceException from this cast in this stub, unlike
            // Unity, which throws an ArgumentException for a null original.
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clones = new Dictionary<Object, Object>();
            var clone = CloneHierarchy(source, clones);
            clone.name = source.name + "(Clone)";
            foreach (var pair in clones.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                CopySerializedFields((Component)pair.Key, (Component)pair.Value, clones);
            }

            clone.transform.parent = parent;
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return (T)clones[original];
        }

        // Goes at the end of the frame.
        public static void Destroy(Object obj) => Engine.ToDestroy.Add(obj);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.Components).OfType<T>().ToArray();

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> clones)
        {
            var clone = new GameObject(source.name);
            clone.SetActive(source.activeSelf);
            clones[source] = clone;
            clones[source.transform] = clone.transform;
            foreach (var component in source.Components.Where(c => !(c is Transform)))
            {
                // Through the component's own constructor, so that its field initializers run.
                clones[component] = clone.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            }

            foreach (var child in source.transform.Children)
            {
                var childClone = CloneHierarchy(child.gameObject, clones);
                childClone.transform.parent = clone.transform;
                childClone.transform.CopyLocal(child);
            }

            clone.transform.localScale = source.transform.localScale;
            return clone;
        }

        // Copies what Unity serializes: public or [SerializeField] fields of value types, strings,
        // engine objects, and lists and arrays of those; references into the hierarchy go to the clone's.
        private static void CopySerializedFields(Component source, Component clone, Dictionary<Object, Object> clones)
        {
            const System.Reflection.BindingFlags declared = System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.DeclaredOnly;
            for (var type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(declared))
                {
                    var elementType = field.FieldType.IsArray ? field.FieldType.GetElementType() :
                        field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>) ?
                        field.FieldType.GetGenericArguments()[0] : field.FieldType;
                    // Fields of other class types are never copied here, unlike Unity, which also
                    // copies fields whose class is marked [Serializable].
                    var serializable = elementType.IsValueType || elementType == typeof(string) || typeof(Object).IsAssignableFrom(elementType);
                    if (serializable && !field.IsInitOnly &&
                        (field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                    {
                        field.SetValue(clone, CopyValue(field.GetValue(source), clones));
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> clones)
        {
            switch (value)
            {
                case Object original:
                    return clones.TryGetValue(original, out var clone) ? clone : original;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), clones), i);
                    }

                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, clones));
                    }

                    return listCopy;
                default:
                    return value;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal readonly AsyncSubject<bool> Destroyed = new AsyncSubject<bool>();
        internal readonly Subject<Collider> TriggerEntered = new Subject<Collider>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Engine.Objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes in this stub; Unity also calls OnEnable or OnDisable on the
        /// scripts whose active state in the hierarchy changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)Attach((Component)Activator.CreateInstance(typeof(T), true));

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            // World position, and with it the parent setter, ignores the parents' localScale in
            // this stub, unlike Unity, where a scaled parent scales its children's offsets.
            get => _parent == null ? _localPosition : _parent.position + _parent.rotation * _localPosition;
            set => _localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        // Keeps the world position and rotation, as Unity does.
        public Transform parent
        {
            get => _parent;
            set
            {
                var (worldPosition, worldRotation) = (position, rotation);
                _parent?.Children.Remove(this);
                _parent = value;
                _parent?.Children.Add(this);
                (position, rotation) = (worldPosition, worldRotation);
            }
        }

        internal void CopyLocal(Transform source)
        {
            _localPosition = source._localPosition;
            _localRotation = source._localRotation;
            localScale = source.localScale;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub; in Unity enabled is a property whose change calls OnEnable
        /// or OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;
    }
}
