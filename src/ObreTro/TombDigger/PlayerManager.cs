/*
 * Sends tap and long-press input to the nearest interactable object within a 1.8 radius of the
 * player, and makes a carried object trail behind the player. GoBeingInteractedWith holds the
 * long-press target from LongPressStarted, through repeated LongPress calls, until LongPressEnded
 * or until the target leaves range. The carried object is left out of target selection, so other
 * objects can be used while it is carried.
 */
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;

namespace ObreTro.TombDigger
{
    public class PlayerManager : MonoBehaviour
    {
        [FormerlySerializedAs("_goBeingInteractedWith")] public InteractableBehaviour GoBeingInteractedWith;
        [FormerlySerializedAs("_goBeingCarried")] public InteractableBehaviour GoBeingCarried;

        public void SingleTap()
        {
            // The carried object is skipped here, and when nothing qualifies the tap does nothing.
            var closestGo = GetClosestGameEntity(GoBeingCarried);
            if (!closestGo)
                return;
            
            closestGo.SimplePress();
        }

        public void LongPress(float duration)
        {
            if (!GoBeingInteractedWith)
                return;
            
            // Range is checked again on every call, so once the target leaves the 1.8 sphere the
            // press ends and the target is cleared.
            if (ObjectStillInRange(GoBeingInteractedWith.GetComponent<Collider>()))
            {
                GoBeingInteractedWith.LongPress(duration);
            }
            else
            {
                LongPressEnded();
            }
        }

        public void LongPressStarted(float duration)
        {
            var closestGo = GetClosestGameEntity(GoBeingCarried);
            if (!closestGo)
            {
                GoBeingInteractedWith = null;
                return;
            }
            
            GoBeingInteractedWith = closestGo;
            GoBeingInteractedWith.LongPressStarted();
            // The target gets LongPressStarted and then a first LongPress with the starting
            // duration.
            GoBeingInteractedWith.LongPress(duration);
        }

        public void LongPressEnded()
        {
            if (!GoBeingInteractedWith)
                return;
            
            GoBeingInteractedWith.LongPressEnded();
            // Clearing the target makes later LongPress calls return early until a new press
            // starts.
            GoBeingInteractedWith = null;
        }

        public void CarryObject(InteractableBehaviour objectToCarry)
        {
            if (GoBeingCarried && GoBeingCarried != objectToCarry)
            {
                GoBeingCarried = null;
            }
            
            GoBeingCarried = objectToCarry;

            // Each change in the player's position is delayed by 0.3 seconds. The carried object
            // then tweens over 0.5 seconds to that older position, which makes it trail behind.
            // The stream stops at the first delayed value after GoBeingCarried becomes null.
            transform.ObserveEveryValueChanged(x => x.position)
                .Delay(System.TimeSpan.FromSeconds(0.3f))
                .TakeWhile(position => GoBeingCarried != null)
                .Subscribe((position) =>
                {
                    var allCollidersInRange = Physics.OverlapSphere(transform.position, 0.5f).ToList();
                    // Nothing moves while the carried object is already within 0.5 of the player.
                    if (allCollidersInRange.Contains(GoBeingCarried.GetComponent<Collider>()))
                        return;
                    GoBeingCarried.transform.DOMove(position, 0.5f);
                });
        }

        private bool ObjectStillInRange(Collider c)
        {
            // Uses the same radius as GetClosestGameEntity, so a target chosen there stays valid
            // until it leaves that sphere.
            var allCollidersInRange = Physics.OverlapSphere(transform.position, 1.8f).ToList();
            return allCollidersInRange.Contains(c);
        }

        private InteractableBehaviour GetClosestGameEntity(InteractableBehaviour Except)
        {
            var allCollidersInRange = Physics.OverlapSphere(transform.position, 1.8f).ToList();
            // Keeps only colliders that have an InteractableBehaviour, are not Except, and accept
            // at least one kind of interaction. It sorts them by squared distance, which gives the
            // same order without a square root: objects at 1.0 and 1.5 compare as 1.0 and 2.25, so
            // the first is picked.
            var gameObjects = allCollidersInRange
                .Where(c => c.GetComponent<InteractableBehaviour>() != null)
                .Select(c => c.GetComponent<InteractableBehaviour>())
                .Where(i => i != Except) // Exclude the given entity from iteration
                .Where(i => i.CanBePressed() || i.CanBeLongPressed() || i.CanBeCarried())
                .OrderBy(i => (i.gameObject.transform.position - transform.position).sqrMagnitude)
                .Take(1)
                .ToList();

            // Returns null when nothing in range qualifies.
            return gameObjects.Count > 0 ? gameObjects[0] : null;
        }
    }
}
