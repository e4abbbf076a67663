/*
 * Runs one round of the game: once StartGame is called, timers advance the time of day, tint the
 * directional light and send in the dead each morning. Timers also launch moles and bees against
 * tombs during daytime. Skeletons and phantoms that reach an escape collider while fleeing raise
 * the panic level, and the panic level drives the bar and the credits screen. All subscriptions
 * are tied to this component's lifetime, and the scene is reloaded to start over.
 */
using System;
using System.Linq;
using DG.Tweening;
using ObreTro.TombDigger;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Triggers;
using Unity.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Observable = UniRx.Observable;

public class GameManager : SerializedMonoBehaviour
{
    /// <summary>
    /// The declaration order matters: StartGame advances time by adding one to the integer value,
    /// and IsDay tests the first three values.
    /// </summary>
    public enum TimesOfDay
    {
        Morning,
        Noon,
        Evening,
        Sundawn,
        MidNight,
        Sunset
    }

    /// <summary>
    /// Wave is a struct, so SpawnBodies can add to a copy read from Waves without changing the
    /// stored entry.
    /// </summary>
    public struct Wave
    {
        public int NumberOfSkeletons;
        public int NumberOfGhosts;
    }

    /// <summary>
    /// Indexed by day number minus one, and the last entry is reused and scaled for later days, so
    /// the list must hold at least one wave.
    /// </summary>
    public System.Collections.Generic.List<Wave> Waves;

    public int SecondsPerPeriod = 5;
    public Color MorningColor = new Color32(255, 246, 214, 255);
    public Color NoonColor = new Color32(249, 255, 214, 255);
    public Color EveningColor = new Color32(255, 239, 214, 255);
    public Color SundawnColor = new Color32(245, 172, 198, 255);
    public Color MidnightColor = new Color32(123, 100, 181, 255);
    public Color SunsetColor = new Color32(255, 214, 235, 255);

    /// <summary>
    /// Begins at Evening, and StartGame switches it to Morning so that day one is counted and
    /// spawned.
    /// </summary>
    public ReactiveProperty<TimesOfDay> TimeOfDayReactive = new ReactiveProperty<TimesOfDay>(TimesOfDay.Evening);

    public int MaxPanic = 10;
    public ReactiveProperty<int> PanicLevelReactive = new ReactiveProperty<int>(0);
    public Image PanicBar;

    public ReactiveProperty<int> NumberOfDaysReactive = new ReactiveProperty<int>(0);
   
   
    public Button PauseButton;
    public ReactiveProperty<bool> GamePauseReactive = new ReactiveProperty<bool>(false);

    public Color32 RedColor;
    public Color32 BlueColor;
    public Color32 GreenColor;

    public DanceUI DanceUI;
    public GameObject CreditsScreen;

    public Skeleton SkeletonPrefab;
    public GameObject MolePrefab;
    public GameObject BeePrefab;
    public Phantom PhantomPrefab;
    public GameObject TombsContainer;

    public Collider NorthEscape;
    public Collider EastEscape;
    public Collider WestEscape;
    public Collider SouthEscape;
    public Collider NorthSpawn;
    public Collider EastSpawn;
    public Collider WestSpawn;
    public Collider SouthSpawn;
    public Light Directional;

    public float MoleSpawnProbability = 50;
    public float BeeSpawnProbability = 50;

    public float MoleSpawnTimer = 15;

    /// <summary>
    /// Builds a new list on every read, in the order north, east, south, west.
    /// </summary>
    public System.Collections.Generic.List<Collider> EscapeZones
    {
        get
        {
            var list = new System.Collections.Generic.List<Collider>();
            list.Add(NorthEscape);
            list.Add(EastEscape);
            list.Add(SouthEscape);
            list.Add(WestEscape);

            return list;
        }
    }

    /// <summary>
    /// Builds a new list on every read, so each spawn loop iteration gets a fresh list.
    /// </summary>
    public System.Collections.Generic.List<Collider> SpawnZones
    {
        get
        {
            var list = new System.Collections.Generic.List<Collider>();
            list.Add(NorthSpawn);
            list.Add(EastSpawn);
            list.Add(SouthSpawn);
            list.Add(WestSpawn);

            return list;
        }
    }

    public int PanicLevel => PanicLevelReactive.Value;
    public int NumberOfDays => NumberOfDaysReactive.Value;

    public bool IsDay => TimeOfDayReactive.Value == TimesOfDay.Morning ||
                         TimeOfDayReactive.Value == TimesOfDay.Noon ||
                         TimeOfDayReactive.Value == TimesOfDay.Evening;

    public void StartGame()
    {
        // The first tick comes one period after StartGame. Taking the value modulo 5 wraps the
        // cycle, so MidNight (4) plus one gives 5, and 5 % 5 = 0 gives Morning.
        Observable.Interval(TimeSpan.FromSeconds(SecondsPerPeriod))
            .TakeUntilDestroy(this)
            .Subscribe(l =>
            {
                var nextTime = (int) TimeOfDayReactive.Value + 1;
                // Force-notify makes the subscriber below run on every tick, even if the value is
                // unchanged.
                TimeOfDayReactive.SetValueAndForceNotify((TimesOfDay) (nextTime % 5));
            });

        // A ReactiveProperty sends its current value to a new subscriber, so this runs once for
        // Evening right away and then on each change.
        TimeOfDayReactive.Subscribe(t =>
        {
            // The day counter is increased before the switch, so SpawnBodies already sees the new
            // day number.
            if (t == TimesOfDay.Morning) NumberOfDaysReactive.SetValueAndForceNotify(NumberOfDaysReactive.Value + 1);

            switch (t)
            {
                case TimesOfDay.Morning:
                    SpawnBodies();
                    Directional.DOColor(MorningColor, 2);
                    break;
                case TimesOfDay.Noon:
                    Directional.DOColor(NoonColor, 2);
                    break;
                case TimesOfDay.Evening:
                    Directional.DOColor(EveningColor, 2);
                    break;
                case TimesOfDay.Sundawn:
                    Directional.DOColor(SundawnColor, 2);
                    break;
                case TimesOfDay.MidNight:
                    Directional.DOColor(MidnightColor, 2);
                    break;
                case TimesOfDay.Sunset:
                    Directional.DOColor(SunsetColor, 2);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(t), t, null);
            }
        });

        // Moles are tried every MoleSpawnTimer seconds, and bees every 1.5 times that, which is
        // 22.5 seconds with the default of 15.
        Observable.Interval(TimeSpan.FromSeconds(MoleSpawnTimer))
           .TakeUntilDestroy(this)
           .Subscribe(l =>
            {
               MoleSpawner();
            });
        
        Observable.Interval(TimeSpan.FromSeconds(MoleSpawnTimer*1.5f))
            .TakeUntilDestroy(this)
            .Subscribe(l =>
            {
                BeeSpawner();
            });

        Observable
            .Merge(
            NorthEscape.OnTriggerEnterAsObservable(),
            SouthEscape.OnTriggerEnterAsObservable(),
            WestEscape.OnTriggerEnterAsObservable(),
            EastEscape.OnTriggerEnterAsObservable())
            .TakeUntilDestroy(this)
            .Where(c => c.GetComponent<Skeleton>() ||  c.GetComponent<Phantom>())
            .Subscribe(EscapeTrigger);

        // Subscribing pushes the current value into PanicObserver, so the bar is reset when the
        // game starts.
        PanicLevelReactive
            .TakeUntilDestroy(this)
            .Subscribe(PanicObserver);
        PanicLevelReactive.Value = 0;

        // This only flips the flag, and other code reacts to GamePauseReactive.
        PauseButton.OnClickAsObservable()
            .TakeUntilDestroy(this)
            .Subscribe(b => GamePauseReactive.Value = !GamePauseReactive.Value);

        // This comes last so that every subscription above already exists when Morning triggers
        // the first day count and wave.
        TimeOfDayReactive.Value = TimesOfDay.Morning;
    }

    private void SpawnBodies()
    {
        Wave wave;
        // On day 1 the index is 0 and uses Waves[0]. With three waves on day 5, index 4 is out of
        // range, so the last wave is used with 5 - 3 = 2 extra skeletons and ghosts.
        if (NumberOfDays - 1 < Waves.Count)
        {
            wave = Waves[NumberOfDays - 1];
        }
        else
        {
            wave = Waves[Waves.Count - 1];
            wave.NumberOfGhosts += NumberOfDays - Waves.Count;
            wave.NumberOfSkeletons += NumberOfDays - Waves.Count;
        }

        for (var i = 0; i < wave.NumberOfSkeletons; i++)
        {
            // The zone is picked at random for each body, and the point comes from the zone's
            // BoxCollider component.
            var zone = SpawnZones[StaticTools.GenerateRandom(SpawnZones.Count)];
            var position = StaticTools.GetPointInCollider(zone.GetComponent<BoxCollider>());
            var skeleton = Instantiate(SkeletonPrefab, position, Quaternion.identity);
            // The particle is placed at the spawned skeleton's own position, after Instantiate has
            // placed it.
            Instantiate(skeleton.CorpseSpawnParticle, skeleton.transform.position, Quaternion.identity);
        }

        for (var i = 0; i < wave.NumberOfGhosts; i++)
        {
            var zone = SpawnZones[StaticTools.GenerateRandom(SpawnZones.Count)];
            var position = StaticTools.GetPointInCollider(zone.GetComponent<BoxCollider>());
            var phantom = Instantiate(PhantomPrefab, position, Quaternion.identity);
            Instantiate(phantom.CorpseSpawnParticle, phantom.transform.position, Quaternion.identity);
        }
    }

    /// <summary>
    /// A skeleton is checked first, so an object carrying both components is handled as a skeleton.
    /// </summary>
    private void EscapeTrigger(Collider c)
    {
        var skeleton = c.GetComponent<Skeleton>();
        var phantom = c.GetComponent<Phantom>();
        if (skeleton && (skeleton.State == Skeleton.SkeletonStates.Escaping ||
                         skeleton.State == Skeleton.SkeletonStates.EscapingAngry))
        {
            // Force-notify runs PanicObserver on every escape. A skeleton adds 1 panic and a
            // phantom adds 2.
            PanicLevelReactive.SetValueAndForceNotify(PanicLevel + 1);
            Destroy(skeleton.gameObject);
        }
        else if (phantom &&
                 phantom.State == Phantom.PhantomStates.Escaping)
        {
            PanicLevelReactive.SetValueAndForceNotify(PanicLevel + 2);

            Destroy(phantom.gameObject);
        }
    }
    
    private void PanicObserver(int panic)
    {
        // The cast avoids integer division. For example, panic 3 with MaxPanic 10 gives a fill of
        // 0.3 instead of 0.
        PanicBar.fillAmount = (float) panic / MaxPanic;
        // Reaching or passing MaxPanic shows the credits screen, and later escapes keep showing
        // it.
        if (panic >= MaxPanic) CreditsScreen.gameObject.SetActive(true);
    }

    public void RestartGame()
    {
        // Reloading the scene throws away all reactive state and subscriptions tied to destroyed
        // objects.
        SceneManager.LoadScene("Scenes/MainScene");
    }

    /// <summary>
    /// Maps a player button color to the color set in the inspector, and any other value throws.
    /// </summary>
    public Color ColorFromEnum(PlayerControler.ButtonColors color)
    {
        switch (color)
        {
            case PlayerControler.ButtonColors.Red:
                return RedColor;
            case PlayerControler.ButtonColors.Blue:
                return BlueColor;
            case PlayerControler.ButtonColors.Green:
                return GreenColor;
            default:
                throw new ArgumentOutOfRangeException(nameof(color), color, null);
        }
    }
    
    /// <summary>
    /// This is async void, so the interval callback returns at the first await while the bee keeps
    /// flying on its own.
    /// </summary>
    async void BeeSpawner()
    {
        // Bees only act during Morning, Noon or Evening, and the random roll is compared against
        // BeeSpawnProbability.
        if (IsDay)
        {
            if (StaticTools.GenerateRandom(100) < BeeSpawnProbability)
            {
                var children = TombsContainer
                    .gameObject
                    .Children()
                    .OfComponent<PhantomTomb>()
                    .Where(t => t.State == PhantomTomb.PhantomTombStates.ClosedWithNiceFlowers)
                    .ToList();

                // With no tomb in the nice-flowers state, the attempt ends without spawning
                // anything.
                if (children.Count == 0) return;

                var selectedTomb = children[StaticTools.GenerateRandom(children.Count)];
                // The bee starts at a random point within 20 units of the tomb on the ground
                // plane, and y is set separately to a height of 3.
                var randomNearPosition = new Vector2(selectedTomb.transform.position.x, selectedTomb.transform.position.z) + UnityEngine.Random.insideUnitCircle * 20;


                var spawnedBee = Instantiate(BeePrefab, new Vector3(randomNearPosition.x, 3, randomNearPosition.y), Quaternion.identity);
                // It waits for the 4-second tween to finish and then pauses half a second before
                // the flowers are marked destroyed.
                await StaticTools.IsComplete(spawnedBee.transform.DOMove(selectedTomb.transform.position, 4));
                await Observable.Timer(TimeSpan.FromSeconds(0.5));
                Destroy(spawnedBee.gameObject);
                selectedTomb.StateReactive.SetValueAndForceNotify(PhantomTomb.PhantomTombStates.ClosedWithDestroyedFlowers);
            }
        }
    }
    
    /// <summary>
    /// This works like BeeSpawner but uses the mole interval and its own probability.
    /// </summary>
    async void MoleSpawner()
    {
        if (IsDay)
        {
            if (StaticTools.GenerateRandom(100) < MoleSpawnProbability)
            {
                // Only tombs that are closed or closed with wood can be dug into.
                var children = TombsContainer
                    .gameObject
                    .Children()
                    .OfComponent<SkeletonTomb>()
                    .Where(t => t.State == SkeletonTomb.SkeletonTombStates.ClosedWithWood || t.State == SkeletonTomb.SkeletonTombStates.Closed)
                    .ToList();

                if (children.Count == 0) return;

                var selectedTomb = children[StaticTools.GenerateRandom(children.Count)];
                var randomNearPosition = new Vector2(selectedTomb.transform.position.x, selectedTomb.transform.position.z) + UnityEngine.Random.insideUnitCircle * 20;


                // The mole starts just above ground at y 0.3, within 20 units of the tomb.
                var spawnedMole = Instantiate(MolePrefab, new Vector3(randomNearPosition.x, 0.3f, randomNearPosition.y), Quaternion.identity);
                await StaticTools.IsComplete(spawnedMole.transform.DOMove(selectedTomb.transform.position, 4));
                await Observable.Timer(TimeSpan.FromSeconds(0.5));
                Destroy(spawnedMole.gameObject);
                // Force-notify makes the tomb's subscribers react even if its state already
                // matched.
                selectedTomb.StateReactive.SetValueAndForceNotify(SkeletonTomb.SkeletonTombStates.OpenedFull);
            }
        }
    }
}
