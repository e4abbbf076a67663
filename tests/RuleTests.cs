using System.Collections.Generic;
using System.Linq;
using ObreTro.TombDigger;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using static GameManager.TimesOfDay;
using Object = UnityEngine.Object;

// The rules, branches and error paths that the jobs rest on.
public class RuleTests : GameTest
{
    [Fact]
    public void DanceUIRefusesFewerThanFourColours()
    {
        var launch = Game.DanceUI.Launch(new List<PlayerControler.ButtonColors> { PlayerControler.ButtonColors.Red });
        Assert.Equal("Colors array too small", launch.Exception.InnerException.Message);
    }

    [Fact]
    public void ADigLetGoEarlyHidesTheBarAndLeavesTheTombClosedAndAFingerDigsLikeTheButton()
    {
        var tomb = NorthTomb;
        PutBy(tomb);
        Play.Touch(1.5f);
        Assert.Equal(Tomb.TombStates.Normal, tomb.State);
        Assert.False(Play.Controls.LoadingBar.gameObject.activeSelf);

        Play.Touch(3.5f);
        Assert.Equal(Tomb.TombStates.Opened, tomb.State);
    }

    [Fact]
    public void APressHeldAcrossAPauseCountsAfreshAfterIt()
    {
        var tomb = NorthTomb;
        PutBy(tomb);
        Input.SetButton("Action", true);
        Play.Wait(2);
        Play.Click("pause");
        Play.Wait(5);
        Play.Click("pause");
        Play.Wait(0.5f);
        Assert.Equal(Tomb.TombStates.Normal, tomb.State);

        Play.Hold(3);
        Assert.Equal(Tomb.TombStates.Opened, tomb.State);
    }

    [Fact]
    public void PastTheLastWaveEachDayAddsASkeletonAndAPhantom()
    {
        Game.NumberOfDaysReactive.Value = 4;
        Game.TimeOfDayReactive.SetValueAndForceNotify(Morning);
        Play.Wait(Play.FrameTime);
        Assert.Equal(5, Game.NumberOfDays);
        Assert.Equal(2 + 3 + 3, All<Skeleton>().Length);
        Assert.Equal(1 + 2 + 3, All<Phantom>().Length);
    }

    [Fact]
    public void BodiesUnderWoodOrNiceFlowersSleepThroughTheNightWhileOthersRise()
    {
        Game.MoleSpawnProbability = Game.BeeSpawnProbability = 0;
        var (sleeper, riser, phantom) = (All<Skeleton>()[0], All<Skeleton>()[1], All<Phantom>().Single());
        var tombs = Tombs<Tomb>();
        tombs[0].OpenTomb();
        tombs[0].TurnIntoSkeletonTomb(sleeper);
        tombs[1].OpenTomb();
        tombs[1].TurnIntoSkeletonTomb(riser);
        tombs[2].OpenTomb();
        tombs[2].TurnIntoPhantomTomb(phantom);
        Play.Wait(Play.FrameTime);
        var (wooden, closed) = (sleeper.SkeletonTomb, riser.SkeletonTomb);
        wooden.PutWood();
        closed.CloseTomb();
        phantom.PhantomTomb.WaterFlowers();

        WaitFor(Sundawn);
        Play.Wait(0.1f);
        Assert.Equal((Skeleton.SkeletonStates.Sleeping, SkeletonTomb.SkeletonTombStates.ClosedWithWood), (sleeper.State, wooden.State));
        Assert.Equal(Phantom.PhantomStates.Sleeping, phantom.State);
        Assert.Equal((Skeleton.SkeletonStates.Escaping, SkeletonTomb.SkeletonTombStates.OpenedEmpty), (riser.State, closed.State));
        Assert.False(closed.Skeleton);
    }

    [Fact]
    public void AtMorningEscapingPhantomsFallBackAndTheNextNightWalkTheirRouteAfresh()
    {
        var buried = All<Phantom>().Single();
        var unburied = Object.Instantiate(Game.PhantomPrefab, new Vector3(0, 0, 8), Quaternion.identity);
        var phantoms = new[] { buried, unburied };
        Tombs<Tomb>()[0].OpenTomb();
        Tombs<Tomb>()[0].TurnIntoPhantomTomb(buried);
        Play.Wait(Play.FrameTime);
        buried.PhantomTomb.CloseTomb();

        // Each is held back once its route has brought it on its way to an escape zone.
        WaitFor(Sundawn);
        WaitUntil(() => phantoms.Select(p => p.GetComponent<NavMeshAgent>()).All(agent =>
        {
            if (Game.EscapeZones.Any(z => z.transform.position == agent.destination)) agent.speed = 0;
            return agent.speed == 0;
        }), 40);
        WaitFor(Morning);
        Assert.Equal(Phantom.PhantomStates.Sleeping, buried.State);
        Assert.False(buried.PhantomRenderer.activeSelf || buried.CorpseRenderer.activeSelf);
        Assert.Equal(Phantom.PhantomStates.Corpse, unburied.State);
        Assert.True(unburied.IsCorpse && unburied.CanBeCarried());

        foreach (var phantom in phantoms)
        {
            phantom.GetComponent<NavMeshAgent>().speed = 2.5f;
        }

        WaitFor(Sundawn);
        Assert.All(phantoms, p => Assert.Equal(Phantom.PhantomStates.Escaping, p.State));
        var (last, walked) = (unburied.transform.position, 0f);
        WaitUntil(() =>
        {
            walked += Vector3.Distance(last, unburied.transform.position);
            last = unburied.transform.position;
            return walked > 2;
        }, 3);
    }

    [Fact]
    public void EscapesRaisePanicUntilMaxPanicShowsTheCredits()
    {
        var corpse = All<Skeleton>().First();
        var spawnedAt = corpse.transform.position;
        corpse.transform.position = Game.NorthEscape.transform.position;
        Play.Wait(Play.FrameTime);
        corpse.transform.position = spawnedAt;
        Assert.Equal(0, Game.PanicLevel);

        Game.MaxPanic = 4;
        WaitUntil(() => Game.PanicLevel > 0);
        Assert.False(Game.CreditsScreen.activeSelf);
        WaitUntil(() => Game.PanicLevel == 4, 40);
        Assert.Equal(1f, Game.PanicBar.fillAmount);
        Assert.True(Game.CreditsScreen.activeSelf);
    }

    [Fact]
    public void AWrongColourOrTheTimeRunningOutSendsTheSkeletonOffAngryAndTheNextDanceStartsAfresh()
    {
        WaitFor(Sundawn);
        var skeleton = All<Skeleton>().First();
        skeleton.GetComponent<NavMeshAgent>().speed = 0;
        var combo = StartDance(skeleton);
        Play.Click(combo[0] == "red" ? "blue" : "red");
        Assert.Equal(Skeleton.SkeletonStates.EscapingAngry, skeleton.State);
        Assert.False(Game.GamePauseReactive.Value || Play.Controls.RedButton.gameObject.activeSelf);
        Play.Wait(skeleton.AngryDuration + 0.1f);
        Assert.Equal(Skeleton.SkeletonStates.Escaping, skeleton.State);

        StartDance(skeleton);
        Play.Wait(skeleton.DanceTime + 0.1f);
        Assert.Equal(Skeleton.SkeletonStates.EscapingAngry, skeleton.State);
        Play.Wait(skeleton.AngryDuration + 0.1f);

        StartDance(skeleton);
        combo.ForEach(c => Play.Click(c));
        Assert.Equal(Skeleton.SkeletonStates.Corpse, skeleton.State);
    }

    [Fact]
    public void PestsComeOnlyByDayAndOnlyToTheTombsTheySpoil()
    {
        Game.MoleSpawnProbability = Game.BeeSpawnProbability = 0;
        var (skeleton, phantom) = (All<Skeleton>()[0], All<Phantom>().Single());
        Tombs<Tomb>()[0].OpenTomb();
        Tombs<Tomb>()[0].TurnIntoSkeletonTomb(skeleton);
        Tombs<Tomb>()[1].OpenTomb();
        Tombs<Tomb>()[1].TurnIntoPhantomTomb(phantom);
        Play.Wait(Play.FrameTime);
        var (skeletonTomb, phantomTomb) = (skeleton.SkeletonTomb, phantom.PhantomTomb);
        skeletonTomb.PutWood();
        phantomTomb.PutStone();

        WaitFor(Sundawn);
        Game.MoleSpawnProbability = Game.BeeSpawnProbability = 100;
        WaitFor(Morning);
        Assert.Equal(SkeletonTomb.SkeletonTombStates.ClosedWithWood, skeletonTomb.State);

        WaitUntil(() => skeletonTomb.State == SkeletonTomb.SkeletonTombStates.OpenedFull, 15);
        Play.Wait(10);
        Assert.Equal(PhantomTomb.PhantomTombStates.ClosedWithStone, phantomTomb.State);
        Assert.True(Game.IsDay);
    }
}
