using System.Linq;
using ObreTro.TombDigger;
using UnityEngine;
using Xunit;
using static GameManager.TimesOfDay;

// One short test a job of ../shared/JOBS.md, played as a player would.
public class JobTests : GameTest
{
    [Fact]
    public void DayCycleMovesOnEachPeriodAndCountsDays()
    {
        var dayCycle = All<DayCycleUI>().Single();
        Assert.Equal(Morning, Game.TimeOfDayReactive.Value);
        Assert.Equal("1", dayCycle.CounterText.text);

        Play.Wait(Game.SecondsPerPeriod);
        Assert.Equal(Noon, Game.TimeOfDayReactive.Value);
        Assert.True(dayCycle.NoonSprite.gameObject.activeSelf);
        Assert.False(dayCycle.MorningSprite.gameObject.activeSelf);
        Play.Wait(2.1f);
        Assert.Equal(Game.NoonColor, Game.Directional.color);

        WaitFor(Evening);
        WaitFor(Sundawn);
        WaitFor(MidNight);
        WaitFor(Morning);
        Assert.Equal("2", dayCycle.CounterText.text);
    }

    [Fact]
    public void MorningSpawnsTheDaysWaveInTheSpawnZonesWithParticles()
    {
        var bodies = All<Skeleton>().Select(s => s.transform.position).Concat(All<Phantom>().Select(p => p.transform.position)).ToList();
        Assert.Equal(2, All<Skeleton>().Count(s => s.State == Skeleton.SkeletonStates.Corpse));
        Assert.Single(All<Phantom>(), p => p.State == Phantom.PhantomStates.Corpse);
        Assert.All(bodies, b => Assert.Contains(Game.SpawnZones, z => z.bounds.Intersects(new Bounds(b, Vector3.zero))));
        Assert.True(All<Transform>().Count(t => t.name == "Particles(Clone)") >= 3);
    }

    [Fact]
    public void MusicCrossfadesToNightAtSundawnAndBackAtMorning()
    {
        var audio = Game.GetComponent<AudioManager>();
        Assert.True(audio.DaySource.isPlaying && audio.NightSource.isPlaying);
        Assert.Equal(0, audio.NightSource.volume);

        WaitFor(Sundawn);
        Play.Wait(2.1f);
        Assert.Equal((0f, 1f), (audio.DaySource.volume, audio.NightSource.volume));

        WaitFor(Morning);
        Play.Wait(2.1f);
        Assert.Equal((1f, 0f), (audio.DaySource.volume, audio.NightSource.volume));
    }

    [Fact]
    public void JoystickWalksThePlayerRelativeToTheCamera()
    {
        var animator = Player.GetComponent<Animator>();
        Input.SetAxis("Horizontal", 1);
        Play.Wait(1);
        Assert.Equal("Walk", animator.LastTrigger);
        Assert.InRange(Player.transform.position.x, 3.8f, 4.2f);
        Assert.True(Player.transform.forward == new Vector3(1, 0, 0));

        Play.Move(0, 1, 0.5f);
        Assert.Equal("Idle", animator.LastTrigger);
        Assert.InRange(Player.transform.position.z, 1.8f, 2.2f);
        Assert.InRange(Play.Controls.MainCamera.transform.position.x, 3, 4.2f);
    }

    [Fact]
    public void TapByACorpseCarriesItAfterThePlayer()
    {
        var skeleton = All<Skeleton>().First();
        Carry(skeleton);

        Play.Move(0, 1, 1);
        Play.Wait(1);
        Assert.True(Vector3.Distance(skeleton.transform.position, Player.transform.position) < 0.5f);
    }

    [Fact]
    public void HoldingByATombFillsTheBarAndOpensIt()
    {
        var tomb = NorthTomb;
        PutBy(tomb);
        Input.SetButton("Action", true);
        Play.Wait(1.5f);
        Assert.True(Play.Controls.LoadingBar.gameObject.activeSelf);
        Assert.InRange(Play.Controls.LoadingBar.fillAmount, 0.4f, 0.6f);

        Play.Hold(2);
        Assert.Equal(Tomb.TombStates.Opened, tomb.State);
        Assert.True(tomb.OpenedStateGo.activeSelf);
        Assert.False(Play.Controls.LoadingBar.gameObject.activeSelf);
    }

    [Fact]
    public void HoldingWithASkeletonByAnOpenedTombBuriesItThenClosesAndPutsWood()
    {
        Game.MoleSpawnProbability = 0;
        var skeleton = All<Skeleton>().First();
        BringToAnOpenedTomb(skeleton);

        Play.Hold(2.5f);
        var skeletonTomb = Tombs<SkeletonTomb>().Single();
        Assert.Equal(SkeletonTomb.SkeletonTombStates.OpenedFull, skeletonTomb.State);
        Assert.Equal(Skeleton.SkeletonStates.Sleeping, skeleton.State);
        Assert.Same(skeleton, skeletonTomb.Skeleton);

        Play.Hold(3.5f);
        Assert.Equal(SkeletonTomb.SkeletonTombStates.Closed, skeletonTomb.State);
        Play.Hold(3.5f);
        Assert.Equal(SkeletonTomb.SkeletonTombStates.ClosedWithWood, skeletonTomb.State);
        Assert.Contains("Put wood on Skeleton Tomb", Log.ToString());
    }

    [Fact]
    public void HoldingWithAPhantomByAnOpenedTombBuriesItThenFlowersAndWaters()
    {
        Game.BeeSpawnProbability = 0;
        var phantom = All<Phantom>().Single();
        BringToAnOpenedTomb(phantom);

        Play.Hold(2.5f);
        var phantomTomb = Tombs<PhantomTomb>().Single();
        Assert.Equal(PhantomTomb.PhantomTombStates.OpenedFull, phantomTomb.State);
        Assert.Equal(Phantom.PhantomStates.Sleeping, phantom.State);

        Play.Hold(3.5f);
        Play.Hold(3.5f);
        Assert.Equal(PhantomTomb.PhantomTombStates.ClosedWithStone, phantomTomb.State);
        Play.Hold(2.5f);
        Play.Hold(2.5f);
        Assert.Equal(PhantomTomb.PhantomTombStates.ClosedWithNiceFlowers, phantomTomb.State);
    }

    [Fact]
    public void AtNightUnburiedBodiesRiseAndEscapeRaisingPanic()
    {
        WaitFor(Sundawn);
        Play.Wait(0.1f);
        Assert.All(All<Skeleton>(), s => Assert.Equal(Skeleton.SkeletonStates.Escaping, s.State));
        Assert.Equal(Phantom.PhantomStates.Escaping, All<Phantom>().Single().State);
        Assert.Single(All<Gift>());

        Play.Wait(Game.SecondsPerPeriod * 2 - 1);
        Assert.Empty(All<Skeleton>());
        Assert.Empty(All<Phantom>());
        Assert.Equal(4, Game.PanicLevel);
        Assert.Equal(0.4f, Game.PanicBar.fillAmount);

        WaitFor(Morning);
        Play.Wait(Play.FrameTime);
        Assert.Empty(All<Gift>());
    }

    [Fact]
    public void DancingTheRightColoursTurnsAnEscapingSkeletonBackIntoACorpse()
    {
        WaitFor(Sundawn);
        var skeleton = All<Skeleton>().First();
        var combo = StartDance(skeleton);
        Assert.True(Game.GamePauseReactive.Value);
        Assert.Equal(Skeleton.SkeletonStates.WatchingDance, skeleton.State);

        combo.ForEach(c => Play.Click(c));
        Assert.Equal(Skeleton.SkeletonStates.Corpse, skeleton.State);
        Assert.False(Game.GamePauseReactive.Value);
        Assert.False(Play.Controls.RedButton.gameObject.activeSelf);
        Assert.Contains("Won the dance", Log.ToString());
    }

    [Fact]
    public void TapByAnEscapingPhantomWithAGiftPutsItToSleep()
    {
        WaitFor(Sundawn);
        Play.Wait(0.1f);
        var phantom = All<Phantom>().Single();
        Put(phantom.transform.position);
        Play.Tap();
        Assert.Equal(Phantom.PhantomStates.Escaping, phantom.State);

        var gift = All<Gift>().Single();
        Put(gift.transform.position);
        Play.Tap();
        Assert.Same(gift, Player.GoBeingCarried);
        Put(phantom.transform.position);
        Play.Tap();
        Assert.Equal(Phantom.PhantomStates.Sleeping, phantom.State);
        Assert.False(gift);
        Assert.False(Player.GoBeingCarried);

        // Asleep with no tomb it is not buried: the next night it rises again.
        WaitFor(Morning);
        WaitFor(Sundawn);
        Play.Wait(0.1f);
        Assert.Equal(Phantom.PhantomStates.Escaping, phantom.State);
    }

    [Fact]
    public void PauseButtonStopsThePlayerAndTheWalkersUntilPressedAgain()
    {
        WaitFor(Sundawn);
        Play.Wait(0.5f);
        var skeleton = All<Skeleton>().First();
        Play.Click("pause");
        var (playerAt, skeletonAt) = (Player.transform.position, skeleton.transform.position);
        Play.Move(1, 0, 1);
        Assert.True(Player.transform.position == playerAt && skeleton.transform.position == skeletonAt);

        Play.Click("pause");
        Play.Move(1, 0, 1);
        Assert.False(Player.transform.position == playerAt || skeleton.transform.position == skeletonAt);
    }

    [Fact]
    public void ByDayAMoleDigsUpAClosedSkeletonTombAndABeeSpoilsNiceFlowers()
    {
        Game.MoleSpawnProbability = 100;
        Game.BeeSpawnProbability = 100;
        var (first, second) = (Tombs<Tomb>()[0], Tombs<Tomb>()[1]);
        first.OpenTomb();
        first.TurnIntoSkeletonTomb(All<Skeleton>().First());
        second.OpenTomb();
        second.TurnIntoPhantomTomb(All<Phantom>().Single());
        Play.Wait(Play.FrameTime);
        Tombs<SkeletonTomb>().Single().CloseTomb();
        Tombs<PhantomTomb>().Single().WaterFlowers();

        WaitUntil(() => All<Transform>().Any(t => t.name == "Mole(Clone)"));
        WaitUntil(() => Tombs<SkeletonTomb>().Single().State == SkeletonTomb.SkeletonTombStates.OpenedFull, 5);
        WaitUntil(() => Tombs<PhantomTomb>().Single().State == PhantomTomb.PhantomTombStates.ClosedWithDestroyedFlowers, 15);
        Assert.True(Game.IsDay);
    }

    [Fact]
    public void RestartButtonLoadsTheSceneAfreshForANewGame()
    {
        var oldGame = Game;
        Game.PanicLevelReactive.Value = Game.MaxPanic;
        Assert.True(Game.CreditsScreen.activeSelf);

        Play.Click("restart");
        Play.Wait(Play.FrameTime);
        Assert.False(oldGame);
        Assert.Equal((0, 1, Morning), (Game.PanicLevel, Game.NumberOfDays, Game.TimeOfDayReactive.Value));
        Assert.False(Game.CreditsScreen.activeSelf);
        Assert.Equal(2, All<Skeleton>().Length);
    }
}
