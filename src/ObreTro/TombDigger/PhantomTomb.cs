/*
 * Drives a phantom grave through a fixed chain of long-press steps: bury a carried phantom, close,
 * place a stone, put down flowers, then water them. StateReactive holds the current step, and
 * every change goes through SetValueAndForceNotify. StateObserver reacts by showing the one
 * matching visual and spawning particles. At night, when the flowers are in their destroyed state,
 * it also sends the buried phantom into its escaping state. LongPress compares the held duration
 * with the step's threshold and fills the shared progress bar. Once the duration passes the
 * threshold, it moves the grave to the next state.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;

namespace ObreTro.TombDigger
{
    public class PhantomTomb : InteractableBehaviour
    {
        public enum PhantomTombStates
        {
            OpenedEmpty,
            OpenedFull,
            Closed,
            ClosedWithStone,
            ClosedWithNiceFlowers,
            ClosedWithDestroyedFlowers
        }

        /// <summary>
        /// A UniRx ReactiveProperty emits its current value on subscribe, so StateObserver also
        /// runs once at Start with OpenedEmpty.
        /// </summary>
        public ReactiveProperty<PhantomTombStates> StateReactive = new ReactiveProperty<PhantomTombStates>(PhantomTombStates.OpenedEmpty);

        public Phantom Phantom;
        public GameObject OpenedEmptyStateGo;
        public GameObject OpenedFullStateGo;
        public GameObject ClosedStateGo;
        public GameObject ClosedWithStoneStateGo;
        public GameObject ClosedNiceFlowsersStateGo;
        public GameObject ClosedDestroyedFlowersStateGo;
        public GameObject Particles;

        /// <summary>
        /// Seconds of holding per step; ClosingTime serves both closing the grave and placing the
        /// stone.
        /// </summary>
        public float ClosingTime = 3;
        public float PlacingFlowersTime = 2;
        public float WateringFlowersTime = 2;

        public PhantomTombStates State => StateReactive.Value;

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
            // OpenedEmpty qualifies only while the carried object exists and has a Phantom
            // component; ClosedWithNiceFlowers is not listed, so it ends all interaction.
            switch (State)
            {
                case PhantomTombStates.OpenedEmpty:
                    if (PlayerControler.Player.GoBeingCarried && PlayerControler.Player.GoBeingCarried.GetComponent<Phantom>()) return true;
                    break;
                case PhantomTombStates.OpenedFull:
                case PhantomTombStates.Closed:
                case PhantomTombStates.ClosedWithStone:
                case PhantomTombStates.ClosedWithDestroyedFlowers:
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
        /// <summary>
        /// Each acting branch calls base.LongPress first, which ends the press if the state no
        /// longer qualifies.
        /// </summary>
        public override void LongPress(float duration)
        {
            switch (State)
            {
                case PhantomTombStates.OpenedEmpty:
                    if (PlayerControler.Player.GoBeingCarried && PlayerControler.Player.GoBeingCarried.GetComponent<Phantom>())
                    {
                        var phantom = PlayerControler.Player.GoBeingCarried.GetComponent<Phantom>();
                        base.LongPress(duration);
                        // Progress uses the carried phantom's own BuryingTime, e.g. 1 s held of a
                        // 4 s burying time fills a quarter of the bar.
                        AdvanceProgress(duration / phantom.BuryingTime);
                        // The comparison is strictly greater than, so the step fires on the first
                        // frame past the threshold.
                        if (duration > phantom.BuryingTime)
                        {
                            BuryPhantom(phantom);
                            HideProgress();
                        }                        
                    }
                    break;
                case PhantomTombStates.OpenedFull:
                    base.LongPress(duration);
                    AdvanceProgress(duration / ClosingTime);
                    if (duration > ClosingTime)
                    {                        
                        CloseTomb();
                        HideProgress();
                    }
                    break;
                case PhantomTombStates.Closed:
                    base.LongPress(duration);
                    AdvanceProgress(duration / ClosingTime);
                    if (duration > ClosingTime)
                    {
                        PutStone();
                        HideProgress();
                    }
                    break;
                case PhantomTombStates.ClosedWithStone:
                    base.LongPress(duration);
                    AdvanceProgress(duration / PlacingFlowersTime);
                    if (duration > PlacingFlowersTime)
                    {
                        PutFlowers();
                        HideProgress();
                    }
                    break;              
                // Damaged flowers are restored by watering, which leads to the final
                // ClosedWithNiceFlowers state.
                case PhantomTombStates.ClosedWithDestroyedFlowers:
                    base.LongPress(duration);
                    AdvanceProgress(duration / WateringFlowersTime);
                    if (duration > WateringFlowersTime)
                    {
                        WaterFlowers();
                        HideProgress();
                    }
                    break;
            }
        }
        public override void LongPressStarted()
        {
        }

        /// <summary>
        /// Keeps a reference to the phantom so StateObserver can later make it escape; Bury is
        /// handed this tomb.
        /// </summary>
        public void BuryPhantom(Phantom phantom)
        {            
            Phantom = phantom;
            Phantom.Bury(this);
            StateReactive.SetValueAndForceNotify(PhantomTombStates.OpenedFull);
            PlayerControler.ResetLongPress();            
        }
        public void CloseTomb()
        {
            StateReactive.SetValueAndForceNotify(PhantomTombStates.Closed);
            PlayerControler.ResetLongPress();            
        }
        public void PutStone()
        {
            StateReactive.SetValueAndForceNotify(PhantomTombStates.ClosedWithStone);
            PlayerControler.ResetLongPress();            
        }
        public void PutFlowers()
        {
            // Flowers are placed already destroyed, so watering is the next step; reaching this
            // state at night also triggers the escape in StateObserver.
            StateReactive.SetValueAndForceNotify(PhantomTombStates.ClosedWithDestroyedFlowers);
            PlayerControler.ResetLongPress();            
        }
        public void WaterFlowers()
        {
            StateReactive.SetValueAndForceNotify(PhantomTombStates.ClosedWithNiceFlowers);
            PlayerControler.ResetLongPress();            
        }

        public void StateObserver(PhantomTombStates newState)
        {
            // Exactly one state object stays active after these six calls, since each one compares
            // against a different state.
            OpenedEmptyStateGo.SetActive(newState == PhantomTombStates.OpenedEmpty);
            OpenedFullStateGo.SetActive(newState == PhantomTombStates.OpenedFull);
            ClosedStateGo.SetActive(newState == PhantomTombStates.Closed);
            ClosedWithStoneStateGo.SetActive(newState == PhantomTombStates.ClosedWithStone);
            ClosedDestroyedFlowersStateGo.SetActive(newState == PhantomTombStates.ClosedWithDestroyedFlowers);
            ClosedNiceFlowsersStateGo.SetActive(newState == PhantomTombStates.ClosedWithNiceFlowers);

            // Particles spawn on every notification, including the initial one at Start.
            Instantiate(Particles, transform.position, Quaternion.identity);
            if (newState == PhantomTombStates.ClosedWithDestroyedFlowers)
            {
                // The escape needs a stored phantom and night; the tuple carries the phantom's
                // current state first and Escaping second.
                if (Phantom && !GameManager.IsDay)
                {
                    Phantom.StateReactive.SetValueAndForceNotify(new Tuple<Phantom.PhantomStates, Phantom.PhantomStates>(Phantom.State, Phantom.PhantomStates.Escaping));
                }
            }
        }
    }

}
