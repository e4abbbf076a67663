/*
 * Drives one graveyard phantom through three states: a corpse lying on the ground, sleeping in a
 * tomb, and escaping as a ghost. Each change goes into StateReactive as a (previous, new) pair,
 * and StateObserver reacts by swapping renderers, toggling the NavMeshAgent and tweening or
 * teleporting. The game manager's time of day pushes the changes: at Sundawn, corpses and phantoms
 * in an unsuitable tomb begin escaping, and at Morning escapees fall back to sleeping or to a
 * corpse. While escaping, Update walks the agent through random graveyard waypoints ending at an
 * escape zone, and a gift is spawned somewhere on the graveyard for the player to bring back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Unity.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.AI;

namespace ObreTro.TombDigger
{
    public class Phantom : InteractableBehaviour
    {
        public enum PhantomStates
        {
            Corpse, // lying somewhere on graveyard
            Sleeping, // in a tomb
            Escaping // moves further in the graveyard
        }

        /// <summary>
        /// Item2 is the state most recently entered; Item1 is the state it came from.
        /// </summary>
        public PhantomStates State
        {
            get => StateReactive.Value.Item2;
        }
        
        /// <summary>
        /// Derived from which renderer is visible rather than from State, so a phantom hidden by
        /// SleepInTomb (both renderers off) is not a corpse.
        /// </summary>
        public bool IsCorpse
        {
            get => CorpseRenderer.gameObject.activeInHierarchy && !PhantomRenderer.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Starts as (Corpse, Corpse). Writers use SetValueAndForceNotify because Tuple compares by
        /// value, so a repeated pair would otherwise be swallowed as "no change".
        /// </summary>
        public ReactiveProperty<Tuple<PhantomStates, PhantomStates>> StateReactive =
            new ReactiveProperty<Tuple<PhantomStates, PhantomStates>>(
                new Tuple<PhantomStates, PhantomStates>(PhantomStates.Corpse, PhantomStates.Corpse));

        /// <summary>
        /// Duration in seconds of the move tween into the tomb; the rotation tween uses a fixed 2
        /// seconds.
        /// </summary>
        public float BuryingTime = 2f;
        private NavMeshAgent _agent;
        private GameManager _gameManager;

        /// <summary>
        /// Waypoints for the current escape, filled by Escape; _destPoint is the index of the next
        /// one to hand to the agent.
        /// </summary>
        private List<Transform> _agentPoints;
        private int _destPoint;
        
        /// <summary>
        /// Set by Bury. It decides whether Morning returns an escapee to Sleeping or to Corpse, and
        /// where an escape starts from.
        /// </summary>
        public PhantomTomb PhantomTomb;
        
        public GameObject PhantomRenderer;
        public GameObject CorpseRenderer;

        public GameObject CorpseSpawnParticle;

        public List<Gift> GiftPrefabs = new List<Gift>();

        #region Monobehavior

        /// <summary>
        /// _agent and _gameManager are fetched before subscribing because a ReactiveProperty emits
        /// its current value on subscribe, so StateObserver runs the Corpse case immediately and
        /// uses _agent.
        /// </summary>
        public override void Start()
        {
            base.Start();
            _agent = GetComponent<NavMeshAgent>();
            _gameManager = FindObjectOfType<GameManager>();

            _gameManager.TimeOfDayReactive
                .TakeUntilDestroy(this)
                .Subscribe(CycleObserver);

            StateReactive
                .TakeUntilDestroy(this)
                .Subscribe(StateObserver);

            // On unpause the agent resumes only for an escaping phantom; sleeping and corpse
            // phantoms keep it stopped.
            _gameManager.GamePauseReactive
                .TakeUntilDestroy(this)
                .Subscribe((pause) =>
                {
                    if (pause)
                    {
                        _agent.isStopped = true;
                    }
                    else if (State != PhantomStates.Sleeping && State != PhantomStates.Corpse)
                        _agent.isStopped = false;
                });
        }

        #endregion

        #region Overrides

        public override void SimplePress()
        {
            switch (State)
            {
                case PhantomStates.Corpse:
                    // Corpses are picked up by the player.
                    if (CanBeCarried())
                        PlayerControler.Player.CarryObject(this);
                    break;
                case PhantomStates.Sleeping:
                    // Do nothing
                    break;
                case PhantomStates.Escaping:
                    // An escaping phantom is calmed by a carried object that has a Gift component.
                    // The gift is consumed and the phantom goes Escaping→Sleeping without gaining
                    // a tomb.
                    if (PlayerControler.Player.GoBeingCarried &&
                        PlayerControler.Player.GoBeingCarried.GetComponent<Gift>())
                    {
                        var gift = PlayerControler.Player.GoBeingCarried.GetComponent<Gift>();
                        StateReactive.SetValueAndForceNotify(new Tuple<PhantomStates, PhantomStates>(State, PhantomStates.Sleeping));
                        PlayerControler.Player.GoBeingCarried = null;
                        Destroy(gift.gameObject);
                    }
                    break;
                default:
                    // Not reached for any declared PhantomStates value.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override bool CanBeLongPressed()
        {
            return false;
        }

        public override bool CanBePressed()
        {
            return State == PhantomStates.Corpse || State == PhantomStates.Escaping;
        }

        public override bool CanBeCarried()
        {
            return State == PhantomStates.Corpse;
        }

        public override void LongPressStarted()
        {
        }

        #endregion

        /// <summary>
        /// The tomb must be assigned before notifying, because the Corpse→Sleeping branch of
        /// StateObserver tweens toward PhantomTomb. The player's hold on this phantom is released
        /// afterwards.
        /// </summary>
        public void Bury(PhantomTomb phantomTomb)
        {
            PhantomTomb = phantomTomb;

            StateReactive.SetValueAndForceNotify(new Tuple<PhantomStates, PhantomStates>(State, PhantomStates.Sleeping));

            if (PlayerControler.Player.GoBeingCarried &&
                PlayerControler.Player.GoBeingCarried == GetComponent<InteractableBehaviour>())
            {
                PlayerControler.Player.GoBeingCarried = null;
            }
        }

        /// <summary>
        /// Reacts to the pair, so the same new state can mean different things. Sleeping entered
        /// from Sleeping does nothing.
        /// </summary>
        public void StateObserver(Tuple<PhantomStates, PhantomStates> stateChange)
        {
            switch (stateChange.Item2)
            {
                case PhantomStates.Corpse:
                    ChangeIntoCorpse();
                    _agent.isStopped = true;
                    break;
                case PhantomStates.Sleeping:
                    if (stateChange.Item1 == PhantomStates.Corpse)
                    {
                        // Makes sure the corpse look is shown before it slides into the tomb.
                        if (!IsCorpse)
                            ChangeIntoCorpse();
                        if (PhantomTomb)
                        {
                            transform.DORotate(PhantomTomb.transform.rotation.eulerAngles, 2);
                            transform.DOMove(PhantomTomb.transform.position, BuryingTime);
                        }
                    }
                    else if (stateChange.Item1 == PhantomStates.Escaping)
                    {
                        // Reached after a gift is handed over: the phantom vanishes where it
                        // stands with a particle burst.
                        Instantiate(CorpseSpawnParticle, transform.position, Quaternion.identity);
                        SleepInTomb();
                    }

                    break;
                case PhantomStates.Escaping:
                    // A buried phantom rises from its tomb's position, so the escape starts there.
                    if (PhantomTomb)
                        transform.position = PhantomTomb.transform.position;
                    ChangeIntoGhost();
                    Escape();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(stateChange), stateChange, null);
            }
        }
        
        /// <summary>
        /// Only Morning and Sundawn cause changes; other times of day are ignored.
        /// </summary>
        public void CycleObserver(GameManager.TimesOfDay time)
        {
            switch (time)
            {
                case GameManager.TimesOfDay.Morning:
                    if (State == PhantomStates.Escaping)
                    {
                        StateReactive.SetValueAndForceNotify(new Tuple<PhantomStates, PhantomStates>(State,
                            PhantomTomb ? PhantomStates.Sleeping : PhantomStates.Corpse));
                    }
                    break;
                case GameManager.TimesOfDay.Sundawn:
                    // Example: a phantom calmed by a gift is Sleeping with no PhantomTomb, so at
                    // the next Sundawn it counts as on a wrong tomb and escapes again.
                    var sleepingOnWrongTomb = State == PhantomStates.Sleeping && 
                                              !(PhantomTomb && PhantomTomb.State == PhantomTomb.PhantomTombStates.ClosedWithNiceFlowers);
                    if (State == PhantomStates.Corpse || sleepingOnWrongTomb)
                    {
                        StateReactive.SetValueAndForceNotify(
                            new Tuple<PhantomStates, PhantomStates>(State, PhantomStates.Escaping));                    
                    }
                    break;
            }
        }

        #region Move

        /// <summary>
        /// Shuffles the tomb container's children with random sort keys and takes up to five as
        /// waypoints, then appends one random escape zone as the final target. Auto-braking is off
        /// so the agent passes through the waypoints without slowing. No destination is set here;
        /// Update assigns each one in turn through GotoNextPoint.
        /// </summary>
        private void Escape()
        {
            var escapeZone = _gameManager.EscapeZones[StaticTools.GenerateRandom(_gameManager.EscapeZones.Count)];
            if (!_agent.enabled)
                _agent.enabled = true;
            
            _agent.autoBraking = false;
            
            var allGraveyardEntities = _gameManager.TombsContainer.Children().ToArray();
            var randomEntities = allGraveyardEntities.OrderBy(x => StaticTools.Rnd.Next()).Take(5);

            _agentPoints = new List<Transform>();
            foreach (var entity in randomEntities)
            {
                _agentPoints.Add(entity.transform);
            }
            _agentPoints.Add(escapeZone.transform);
            _destPoint = 0;
            _agent.isStopped = false;

            // Releases the phantom if the player was still carrying it when it woke.
            if (PlayerControler.Player.GoBeingCarried == GetComponent<InteractableBehaviour>())
                PlayerControler.Player.GoBeingCarried = null;
            
            SpawnGift();
        }

        private void GotoNextPoint() {
     
            // Returns if no points have been set up
            if (_agentPoints.Count == 0)
                return;
        
            // After the escape zone, the last point, no new destination is given, so the phantom
            // waits there until Morning.
            if (_destPoint >= _agentPoints.Count)
                return;
            // Set the agent to go to the currently selected destination.
            _agent.destination = _agentPoints[_destPoint].position;
 
            _destPoint++;
        }
 
        /// <summary>
        /// Polls only while escaping. Once the agent has a computed path and is within 0.5 units of
        /// its target, it moves on to the next waypoint.
        /// </summary>
        private void Update() {
            if (State != PhantomStates.Escaping)
                return;
            
            if (!_agent.pathPending && _agent.remainingDistance < 0.5f)
                GotoNextPoint();
        }

        #endregion

        #region Helpers
        
        /// <summary>
        /// Disables the agent so it no longer moves the transform while the corpse is carried or
        /// tweened.
        /// </summary>
        private void ChangeIntoCorpse()
        {
            PhantomRenderer.gameObject.SetActive(false);
            CorpseRenderer.gameObject.SetActive(true);
            _agent.enabled = false;
            Instantiate(CorpseSpawnParticle, transform.position, Quaternion.identity);
        }
        
        private void ChangeIntoGhost()
        {
            CorpseRenderer.gameObject.SetActive(false);
            _agent.enabled = true;
            PhantomRenderer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only stops the agent if it is enabled.
        /// </summary>
        private void SleepInTomb()
        {
            CorpseRenderer.gameObject.SetActive(false);
            PhantomRenderer.gameObject.SetActive(false);
            if (_agent.enabled)
                _agent.isStopped = true;
        }
        
        #endregion

        #region Gift

        /// <summary>
        /// Places a random gift prefab within 20 units of a random tomb on the XZ plane, at height
        /// 1. Example: a tomb at (10, 0, 5) with a unit-circle sample of (0.5, -0.2) gives offset
        /// (10, -4), so the gift lands at (20, 1, 1).
        /// </summary>
        private void SpawnGift()
        {
            var tombs =  _gameManager.TombsContainer.Children().ToArray();
            var gift = GiftPrefabs[StaticTools.GenerateRandom(GiftPrefabs.Count)];
            var randomTomb = tombs[StaticTools.GenerateRandom(tombs.Length)];
            
            var position = new Vector2(randomTomb.transform.position.x, randomTomb.transform.position.z) +
                           UnityEngine.Random.insideUnitCircle * 20;
            var instGift = Instantiate(gift, new Vector3(position.x, 1, position.y), Quaternion.identity);
            instGift.Float();
        }
        #endregion
    }
}
