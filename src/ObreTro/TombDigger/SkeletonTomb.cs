/*
 * Drives a skeleton grave through three long-press steps: bury a carried skeleton, close the
 * grave, then lay wood on it. StateReactive holds the step, and every change is force-notified to
 * StateObserver. StateObserver shows the matching visual and spawns particles. At night it also
 * sets the buried skeleton to Escaping when the grave is OpenedFull or Closed. LongPress compares
 * the held duration with the step's threshold, fills the shared progress bar, and moves to the
 * next state once past it.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;

namespace ObreTro.TombDigger
{
    public class SkeletonTomb : InteractableBehaviour
    {
        public enum SkeletonTombStates
        {
            OpenedEmpty,
            OpenedFull,
            Closed,
            ClosedWithWood
        }

        /// <summary>
        /// FormerlySerializedAs loads values saved under the field name State into StateReactive.
        /// </summary>
        [FormerlySerializedAs("State")] public ReactiveProperty<SkeletonTombStates> StateReactive = new ReactiveProperty<SkeletonTombStates>(SkeletonTombStates.OpenedEmpty);

        public Skeleton Skeleton;
        public GameObject OpenedEmptyStateGo;
        public GameObject OpenedFullStateGo;
        public GameObject ClosedStateGo;
        public GameObject ClosedWithWoodStateGo;
        public GameObject Particles;

        /// <summary>
        /// One threshold covers both closing the grave and laying wood; with 3 s, a 1.2 s hold
        /// shows a 0.4 fill.
        /// </summary>
        public float ClosingTime = 3;

        public SkeletonTombStates State => StateReactive.Value;

        public override void Start()
        {
            base.Start();
            Debug.Log(PlayerControler);
            StateReactive.TakeUntilDestroy(this).Subscribe(StateObserver);
        }

        public override void SimplePress()
        {
        }
        public override bool CanBeLongPressed()
        {
            // OpenedEmpty qualifies only while the carried object has a Skeleton component;
            // ClosedWithWood is the end state and returns false.
            switch (State)
            {
                case SkeletonTombStates.OpenedEmpty:
                    if (PlayerControler.Player.GoBeingCarried && PlayerControler.Player.GoBeingCarried.GetComponent<Skeleton>()) return true;
                    break;
                case SkeletonTombStates.OpenedFull:
                case SkeletonTombStates.Closed:
                    return true;
            }

            return false;
        }
        public override bool CanBePressed()
        {
            return false;
        }
        public override bool CanBeCarried()
        {
            return false;
        }
        public override void LongPress(float duration)
        {
            // Each acting branch calls base.LongPress first, which ends the press if the state no
            // longer qualifies.
            switch (State)
            {
                case SkeletonTombStates.OpenedEmpty:
                    if (PlayerControler.Player.GoBeingCarried && PlayerControler.Player.GoBeingCarried.GetComponent<Skeleton>())
                    {
                        var skeleton = PlayerControler.Player.GoBeingCarried.GetComponent<Skeleton>();
                        base.LongPress(duration);
                        // The carried skeleton supplies its own BuryingTime, so different
                        // skeletons can take different times to bury.
                        AdvanceProgress(duration / skeleton.BuryingTime);
                        // Past the threshold the skeleton is buried, and the tomb stores it so
                        // StateObserver can reach it later.
                        if (duration > skeleton.BuryingTime)
                        {
                            BurySkeleton(skeleton);
                            HideProgress();
                        }                        
                    }
                    break;
                case SkeletonTombStates.OpenedFull:
                    base.LongPress(duration);
                    AdvanceProgress(duration / ClosingTime);
                    if (duration > ClosingTime)
                    {                        
                        CloseTomb();
                        HideProgress();
                    }
                    break;
                case SkeletonTombStates.Closed:
                    base.LongPress(duration);
                    AdvanceProgress(duration / ClosingTime);
                    if (duration > ClosingTime)
                    {
                        PutWood();
                        HideProgress();
                    }
                    break;
            }
        }
        public override void LongPressStarted()
        {
        }

        public void BurySkeleton(Skeleton skeleton)
        {
            Skeleton = skeleton;
            Skeleton.Bury(this);
            StateReactive.SetValueAndForceNotify(SkeletonTombStates.OpenedFull);
            PlayerControler.ResetLongPress();
            Debug.Log("Buried Skeleton");
        }
        public void CloseTomb()
        {
            StateReactive.SetValueAndForceNotify(SkeletonTombStates.Closed);
            PlayerControler.ResetLongPress();
            Debug.Log("Close Skeleton Tomb");
        }
        public void PutWood()
        {
            StateReactive.SetValueAndForceNotify(SkeletonTombStates.ClosedWithWood);
            PlayerControler.ResetLongPress();
            Debug.Log("Put wood on Skeleton Tomb");
        }

        public void StateObserver(SkeletonTombStates newState)
        {
            OpenedEmptyStateGo.SetActive(newState == SkeletonTombStates.OpenedEmpty);
            OpenedFullStateGo.SetActive(newState == SkeletonTombStates.OpenedFull);
            ClosedStateGo.SetActive(newState == SkeletonTombStates.Closed);
            // Exactly one of the four visuals stays active per state; particles spawn on every
            // notification, including the initial OpenedEmpty one emitted when Start subscribes.
            ClosedWithWoodStateGo.SetActive(newState == SkeletonTombStates.ClosedWithWood);
            Instantiate(Particles, transform.position, Quaternion.identity);
            // Burying or closing at night sets a stored skeleton to Escaping; by day, or with no
            // skeleton yet, nothing happens.
            if (newState == SkeletonTombStates.OpenedFull || newState == SkeletonTombStates.Closed)
            {
                if (Skeleton && !GameManager.IsDay)
                {
                    Skeleton.StateReactive.SetValueAndForceNotify(Skeleton.SkeletonStates.Escaping);
                }
            }
        }
    }
}
