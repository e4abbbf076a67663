// Plain stand-in for the Unity engine: input, physics, the engine's components, logging and randomness.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // The host sets the buttons, axes and touches; down and up hold only in the frame the state changed.
    public static class Input
    {
        private static readonly HashSet<string> Held = new HashSet<string>();
        private static readonly HashSet<string> HeldLastFrame = new HashSet<string>();
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        public static bool simulateMouseWithTouches { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];

        /// <summary>
        /// Unity throws an ArgumentException for a button or axis that is not set up in its input
        /// settings; here an unknown name reads as not held or 0. GetAxis here gives the set value
        /// at once, without the sensitivity and gravity smoothing Unity applies.
        /// </summary>
        public static bool GetButton(string buttonName) => Held.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => Held.Contains(buttonName) && !HeldLastFrame.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => !Held.Contains(buttonName) && HeldLastFrame.Contains(buttonName);
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var value) ? value : 0;

        public static void SetButton(string buttonName, bool held)
        {
            if (held)
            {
                Held.Add(buttonName);
            }
            else
            {
                Held.Remove(buttonName);
            }
        }

        public static void SetAxis(string axisName, float value) => Axes[axisName] = value;

        internal static void EndFrame()
        {
            HeldLastFrame.Clear();
            HeldLastFrame.UnionWith(Held);
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Unity's bounds grow with the object's scale and rotation; here only position and center
        /// count.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public static class Physics
    {
        private static HashSet<(Collider, Collider)> _overlapping = new HashSet<(Collider, Collider)>();

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            ActiveColliders().Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        private static IEnumerable<Collider> ActiveColliders() => Object.FindObjectsOfType<Collider>().Where(c => c.enabled);

        // A trigger that begins to overlap another collider tells its object's scripts.
        internal static void SendTriggerEnters()
        {
            var colliders = ActiveColliders().ToList();
            var overlapping = new HashSet<(Collider, Collider)>();
            foreach (var trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (var other in colliders.Where(c => c.gameObject != trigger.gameObject && c.bounds.Intersects(trigger.bounds)))
                {
                    overlapping.Add((trigger, other));
                }
            }

            foreach (var (trigger, other) in overlapping.Except(_overlapping).ToList())
            {
                // Unity also sends OnTriggerEnter to the other object's scripts and needs a
                // Rigidbody or CharacterController on one of the two; here only the trigger's
                // object is told, and no body is needed.
                foreach (var behaviour in trigger.gameObject.Components.OfType<MonoBehaviour>().ToList())
                {
                    Engine.Send(behaviour, "OnTriggerEnter", other);
                }

                Engine.Run(() => trigger.gameObject.TriggerEntered.OnNext(other));
            }

            _overlapping = overlapping;
        }
    }

    public class Camera : Component
    {
        // A plain projection: the point as seen from the camera, one unit a pixel.
        public Vector3 WorldToScreenPoint(Vector3 position) => Quaternion.Inverse(transform.rotation) * (position - transform.position);
    }

    public class Light : Component
    {
        public Color color = Color.white;
    }

    public class Animator : Component
    {
        public string LastTrigger { get; private set; }

        public void SetTrigger(string name) => LastTrigger = name;
    }

    public class AudioSource : Component
    {
        public float volume = 1;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class RectTransform : Component
    {
        // The rectangle on the screen.
        public Rect rect;
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => rect.rect.Contains(screenPoint);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }

    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)Generator.NextDouble() * (maxInclusive - minInclusive);

        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = Generator.NextDouble() * 2 * Math.PI;
                var radius = (float)Math.Sqrt(Generator.NextDouble());
                return new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
            }
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAs : Attribute
    {
        public FormerlySerializedAs(string oldName)
        {
        }
    }
}

namespace UnityEngine.AI
{
    // Plain stand-in: no navigation mesh; the agent walks straight to its destination.
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool autoBraking = true;
        private Vector3? _destination;

        public bool isStopped { get; set; }
        public bool pathPending => false;
        public float remainingDistance => _destination.HasValue ? Vector3.Distance(transform.position, _destination.Value) : 0;

        public Vector3 destination
        {
            get => _destination ?? transform.position;
            set => _destination = value;
        }

        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            return true;
        }

        internal void Move(float deltaTime)
        {
            if (!enabled)
            {
                // A disabled agent leaves the navigation and loses its path, as in Unity.
                _destination = null;
                return;
            }

            if (isStopped || !_destination.HasValue)
            {
                return;
            }

            var offset = _destination.Value - transform.position;
            var step = speed * deltaTime;
            // Unity's agent speeds up by its acceleration and turns at its angular speed; here it
            // moves at full speed and faces its way at once.
            transform.position = offset.magnitude <= step ? _destination.Value : transform.position + offset.normalized * step;
            if (offset.x != 0 || offset.z != 0)
            {
                transform.forward = new Vector3(offset.x, 0, offset.z);
            }
        }
    }
}
