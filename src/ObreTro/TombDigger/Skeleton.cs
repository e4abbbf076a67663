/*
 * Drives a grave-robbing character that is either a carriable corpse or a walking skeleton,
 * keeping its current mode in a reactive state property. StateObserver reacts to every state
 * change by swapping renderers, triggering animations and starting or stopping the NavMeshAgent.
 * CycleObserver turns game time-of-day changes into state changes, and SimplePress handles player
 * input. Pressing an escaping skeleton pauses the game and starts a dance challenge: the player
 * must repeat a random color combo, built once in Start, within DanceTime seconds. Success turns
 * it back into a corpse; a wrong key or timeout makes it escape angrily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;
using UnityEngine.Serialization;

namespace ObreTro.TombDigger
{
    public class Skeleton : InteractableBehaviour
    {
        public enum SkeletonStates
        {
            Corpse,
            Sleeping,
            Escaping,            
            WatchingDance,
            EscapingAngry,
        }

        /// <summary>
        /// Starts as Corpse, and every later change reaches StateObserver through the subscription
        /// made in Start.
        /// </summary>
        public ReactiveProperty<SkeletonStates> StateReactive = new ReactiveProperty<SkeletonStates>(SkeletonStates.Corpse);
        
        public SkeletonStates State => StateReactive.Value;

        private NavMeshAgent _agent;
        private GameManager _gameManager;
        
        public SkeletonTomb SkeletonTomb;
        public float BuryingTime = 2;

        public GameObject SkeletonRenderer;
        public GameObject CorpseRenderer;
        public GameObject CorpseSpawnParticle;

        /// <summary>
        /// True only when the corpse renderer is active and the skeleton renderer is inactive, so a
        /// half-switched object counts as neither.
        /// </summary>
        public bool IsCorpse => CorpseRenderer.gameObject.activeInHierarchy && !SkeletonRenderer.gameObject.activeInHierarchy;

        public float DanceTime = 3;
        public int ComboLenght = 4;
        public int AngryDuration = 3;

        /// <summary>
        /// Target combo of ComboLenght colors, picked once in Start and reused for every dance
        /// attempt by this skeleton.
        /// </summary>
        private List<PlayerControler.ButtonColors> _colorCombo;
        /// <summary>
        /// Colors entered so far in the current attempt; a press at index i is compared against
        /// _colorCombo at the same index.
        /// </summary>
        private List<PlayerControler.ButtonColors> _playerColorCombo;

        private System.IDisposable _playerButtonComboObserver;
        private System.IDisposable _playerComboTimer;
        private Animator _animator;

        public override void Start()
        {
            base.Start();
            _agent = GetComponent<NavMeshAgent>();
            _animator = SkeletonRenderer.GetComponent<Animator>();
            _gameManager = FindObjectOfType<GameManager>();
            _gameManager.TimeOfDayReactive.TakeUntilDestroy(this).Subscribe(CycleObserver);
            StateReactive.TakeUntilDestroy(this).Subscribe(StateObserver);
            
            // Each slot takes a random member of ButtonColors, so repeated colors are possible;
            // with ComboLenght 4 the combo has exactly four entries.
            _colorCombo = new List<PlayerControler.ButtonColors>();
            var values = Enum.GetValues(typeof(PlayerControler.ButtonColors));
            for (var i = 0; i < ComboLenght; i++)
            {
                var r = (PlayerControler.ButtonColors)values.GetValue(StaticTools.Rnd.Next(values.Length));
                _colorCombo.Add(r);
            }

            // Pausing always halts the agent, but unpausing resumes it only in walking states,
            // since a Corpse or Sleeping skeleton must stay put.
            _gameManager.GamePauseReactive.TakeUntilDestroy(this).Subscribe(pause =>
            {
                if (pause) _agent.isStopped = true;
                else if(State != SkeletonStates.Sleeping && State != SkeletonStates.Corpse) _agent.isStopped = false;
            });
        }

        public override async void SimplePress()
        {
            switch (State)
            {
                case SkeletonStates.Corpse:
                    if (CanBeCarried())
                    {
                        PlayerControler.Player.CarryObject(this);
                    } 
                    break;
                case SkeletonStates.Escaping:
                    // Pausing here stops the agent through the pause subscription from Start while
                    // the dance UI runs.
                    _gameManager.GamePauseReactive.Value = true;
                    await _gameManager.DanceUI.Launch(_colorCombo);
                    PlayerControler.ShowDanceUI();
                    _playerColorCombo = new List<PlayerControler.ButtonColors>();
                    // Take limits the subscription to ComboLenght presses, so a fully correct
                    // combo ends the subscription without an explicit Dispose.
                    _playerButtonComboObserver = PlayerControler.ButtonStream.Take(ComboLenght).Subscribe(c =>
                    {
                        _playerColorCombo.Add(c);
                        Debug.Log(c);
                        // Only the newest press is checked. With a four-color combo, if the first
                        // two presses match and the third differs from _colorCombo[2], the
                        // skeleton turns angry at the third press.
                        if (_playerColorCombo[_playerColorCombo.Count - 1] != _colorCombo[_playerColorCombo.Count - 1])
                        {
                            Debug.Log("<color=red>Oups Wrong key !</color>");
                            StateReactive.Value = SkeletonStates.EscapingAngry;
                            _playerComboTimer.Dispose();
                            _playerButtonComboObserver.Dispose();
                            _playerColorCombo = new List<PlayerControler.ButtonColors>();
                            PlayerControler.HideDanceUI();
                            _gameManager.GamePauseReactive.Value = false;
                        }
                        else if (_playerColorCombo.Count == ComboLenght && _playerColorCombo.SequenceEqual(_colorCombo))
                        {
                            Debug.Log("<color=yellow>Won the dance bitch !</color>");
                            _playerColorCombo = new List<PlayerControler.ButtonColors>();
                            StateReactive.Value = SkeletonStates.Corpse;
                            _playerComboTimer.Dispose();
                            PlayerControler.HideDanceUI();
                            _gameManager.GamePauseReactive.Value = false;
                        }
                    });
                    // Fires once after DanceTime seconds unless the success or failure path
                    // disposes it first, and counts a missed deadline as a failure.
                    _playerComboTimer = Observable.Timer(TimeSpan.FromSeconds(DanceTime)).Subscribe(c =>
                    {
                        Debug.Log("_playerComboTimer subscribe");
                        _playerColorCombo = new List<PlayerControler.ButtonColors>();
                        StateReactive.Value = SkeletonStates.EscapingAngry;
                        _playerButtonComboObserver.Dispose();
                        PlayerControler.HideDanceUI();
                        _gameManager.GamePauseReactive.Value = false;
                    });
                    // The state changes only after both subscriptions exist, and WatchingDance
                    // makes further presses do nothing.
                    StateReactive.Value = SkeletonStates.WatchingDance;
                    break;
                case SkeletonStates.Sleeping:
                case SkeletonStates.WatchingDance:
                case SkeletonStates.EscapingAngry:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        public override bool CanBeLongPressed()
        {
            return false;
        }
        public override bool CanBePressed()
        {
            // Only Corpse (to carry) and Escaping (to dance) respond to presses, matching the two
            // active cases in SimplePress.
            return (State == SkeletonStates.Corpse || State == SkeletonStates.Escaping);
        }
        public override bool CanBeCarried()
        {
            return State == SkeletonStates.Corpse;
        }
        public override void LongPressStarted()
        {
        }

        /// <summary>
        /// Stores the tomb before notifying so the Sleeping handler can move the body onto it.
        /// </summary>
        public void Bury(SkeletonTomb skeletonTomb)
        {
            SkeletonTomb = skeletonTomb;
            // Forced notification runs StateObserver even if the state is already Sleeping, so the
            // body still aligns with the new tomb.
            StateReactive.SetValueAndForceNotify(SkeletonStates.Sleeping);
            // Releases the player's grip only when the carried object is this skeleton.
            if (PlayerControler.Player.GoBeingCarried && PlayerControler.Player.GoBeingCarried == GetComponent<InteractableBehaviour>())
            {
                PlayerControler.Player.GoBeingCarried = null;
            }
        }

        public void StateObserver(SkeletonStates state)
        {
            switch (state)
            {
                case SkeletonStates.Corpse:
                    ChangeIntoCorpse();

                    if(_agent.enabled)
                        _agent.isStopped = true;

                    break;
                case SkeletonStates.Sleeping:
                    // A skeleton buried while walking first reverts to its corpse form.
                    if (!IsCorpse) ChangeIntoCorpse();
                    if (SkeletonTomb)
                    {
                        // Tweens rotation and position to the tomb over one second.
                        transform.DORotate(SkeletonTomb.transform.rotation.eulerAngles, 1);
                        transform.DOMove(SkeletonTomb.transform.position, 1);
                    }
                    _animator.SetTrigger("Sleeping"); 
                    break;
                case SkeletonStates.Escaping:
                    if (IsCorpse) ChangeIntoSkeleton();
                    _animator.SetTrigger("Walking"); 
                    Escape();
                    break;
                case SkeletonStates.WatchingDance:
                    _animator.SetTrigger("Idle");
                    break;
                case SkeletonStates.EscapingAngry:
                    _animator.SetTrigger("AngryWalking");
                    // After AngryDuration seconds the state returns to Escaping, which runs Escape
                    // again and picks a fresh random zone. TakeUntilDestroy stops the timer if the
                    // object is destroyed first.
                    Observable.Timer(TimeSpan.FromSeconds(AngryDuration)).TakeUntilDestroy(this).Subscribe((c) =>
                    {
                        StateReactive.Value = SkeletonStates.Escaping;
                    });
                    Escape();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        public void CycleObserver(GameManager.TimesOfDay time)
        {
            switch (time)
            {
                case GameManager.TimesOfDay.Morning:
                    // At Morning every active skeleton collapses back into a corpse, while Corpse
                    // and Sleeping are left as they are.
                    if (State != SkeletonStates.Corpse && State != SkeletonStates.Sleeping)
                    {
                        StateReactive.SetValueAndForceNotify(SkeletonStates.Corpse);
                    }
                    break;
                case GameManager.TimesOfDay.Sundawn:
                    // At Sundawn loose corpses always rise. A sleeping one rises only if its tomb
                    // is not ClosedWithWood, and this reads SkeletonTomb, which Bury sets.
                    if (State == SkeletonStates.Corpse ||
                    (State == SkeletonStates.Sleeping && SkeletonTomb.State != SkeletonTomb.SkeletonTombStates.ClosedWithWood))
                    {
                        StateReactive.SetValueAndForceNotify(SkeletonStates.Escaping);
                    }
                    break;
                default:
                    break;
            }
        }

        private void Escape()
        {
            var randomEscapeZone = _gameManager.EscapeZones[StaticTools.GenerateRandom(_gameManager.EscapeZones.Count)];
            // The agent may be disabled by ChangeIntoCorpse, and a disabled NavMeshAgent cannot
            // take a destination, so it is re-enabled first.
            if(!_agent.enabled) _agent.enabled = true;
            _agent.SetDestination(randomEscapeZone.transform.position);
            _agent.isStopped = false;
            // An escaping skeleton is pulled out of the player's hands if it is being carried.
            if (PlayerControler.Player.GoBeingCarried == GetComponent<InteractableBehaviour>()) PlayerControler.Player.GoBeingCarried = null;
            if (SkeletonTomb != null)
            {
                // Unlinks both sides: the tomb is marked OpenedEmpty with a forced notification
                // and drops its Skeleton reference, then this skeleton forgets the tomb.
                SkeletonTomb.StateReactive.SetValueAndForceNotify(SkeletonTomb.SkeletonTombStates.OpenedEmpty);
                SkeletonTomb.Skeleton = null;
                SkeletonTomb = null;
            }
        }
        private void ChangeIntoCorpse()
        {
            SkeletonRenderer.gameObject.SetActive(false);
            CorpseRenderer.gameObject.SetActive(true);
            // Disabling the agent keeps the corpse from moving while it is carried or lying in a
            // tomb.
            _agent.enabled = false;
            Instantiate(CorpseSpawnParticle, transform.position, Quaternion.identity);
        }
        private void ChangeIntoSkeleton()
        {        
            CorpseRenderer.gameObject.SetActive(false);
            // The agent is re-enabled as the skeleton becomes visible, so Escape can give it a
            // destination right after.
            _agent.enabled = true;
            SkeletonRenderer.gameObject.SetActive(true);
        }
    }
}
