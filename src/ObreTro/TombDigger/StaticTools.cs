/*
 * Shared helpers: one shared System.Random, a random floor point inside a box collider, and an
 * awaitable wrapper around a DOTween tween's completion.
 */
using System;
using DG.Tweening;
using UnityEngine;
using System.Threading.Tasks;
using Random = System.Random;

namespace ObreTro.TombDigger
{
    public static class StaticTools
    {
        public static readonly System.Random Rnd = new System.Random();

        /// <summary>
        /// Returns a value from 0 to nb − 1; an nb of 0 returns 0, and a negative nb throws.
        /// </summary>
        public static int GenerateRandom(int nb) => Rnd.Next(nb);

        public static Vector3 GetPointInCollider(this BoxCollider area)
        {
            var bounds = area.bounds;
            var center = bounds.center;

            // Uses world-space axis-aligned bounds, so a rotated box can yield points outside the
            // box itself; y is always 0.
            float x = UnityEngine.Random.Range(center.x - bounds.extents.x, center.x + bounds.extents.x);
            float z = UnityEngine.Random.Range(center.z - bounds.extents.z, center.z + bounds.extents.z);

            return new Vector3(x, 0, z);
        }  

        public static async Task<T> IsComplete<T>(this T t) where T : Tween
        {
            var completionSource = new TaskCompletionSource<T>();
            // The existing onComplete callback runs first, then the task completes; a tween that
            // never completes leaves the task pending.
            var onComplete = t.onComplete;
            t.OnComplete(() => {
                onComplete?.Invoke();
                completionSource.SetResult(t);
            });
            return await completionSource.Task;
        }
    }
}
