// Small replacement for LINQ to GameObject (Unity.Linq): walking the hierarchy of game objects.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Linq
{
    public static class GameObjectExtensions
    {
        public static IEnumerable<GameObject> Children(this GameObject origin) => origin.transform.Children.Select(t => t.gameObject);

        // Everything below the origin, depth first, not the origin itself.
        public static IEnumerable<GameObject> Descendants(this GameObject origin) => origin.Children().SelectMany(c => c.Descendants().Prepend(c));

        public static IEnumerable<T> OfComponent<T>(this IEnumerable<GameObject> source) where T : Component =>
            source.Select(g => g.GetComponent<T>()).Where(c => c != null);
    }
}
