using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObreTro.TombDigger;
using Unity.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in's state is shared: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads Scenes/MainScene and starts the game as the example does.
public abstract class GameTest
{
    protected readonly StringWriter Log = new StringWriter();

    protected GameTest()
    {
        Console.SetOut(Log);
        Play.Start();
    }

    protected static GameManager Game => Play.Game;
    protected static PlayerManager Player => Play.Controls.Player;

    protected static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();

    protected static List<T> Tombs<T>() where T : Component => Game.TombsContainer.Children().OfComponent<T>().ToList();

    // A tomb on the north row, far from the spawn zones.
    protected static Tomb NorthTomb => Tombs<Tomb>().First(t => t.transform.position.z > 0);

    protected static void Put(Vector3 position) => Player.transform.position = position;

    protected static void PutBy(Component tomb) => Put(tomb.transform.position - new Vector3(0, 0, 1.7f));

    protected static void WaitUntil(Func<bool> condition, float seconds = 120)
    {
        for (var waited = 0f; !condition(); waited += Play.FrameTime)
        {
            Assert.True(waited < seconds, "waited too long");
            Play.Wait(Play.FrameTime);
        }
    }

    protected static void WaitFor(GameManager.TimesOfDay time) => WaitUntil(() => Game.TimeOfDayReactive.Value == time);

    protected static void Carry(Component body)
    {
        Put(body.transform.position);
        Play.Tap();
        Assert.Same(body, Player.GoBeingCarried);
    }

    // Digs the north tomb, carries the body and stands by the tomb with it.
    protected static void BringToAnOpenedTomb(Component body)
    {
        PutBy(NorthTomb);
        Play.Hold(3.5f);
        Carry(body);
        PutBy(NorthTomb);
    }

    // Taps by an escaping skeleton and waits until the colour buttons show; returns the combo the bubbles showed.
    protected static List<string> StartDance(Skeleton skeleton)
    {
        Put(skeleton.transform.position);
        Play.Tap();
        WaitUntil(() => Play.Controls.RedButton.gameObject.activeSelf, 5);
        var combo = new[] { Game.DanceUI.FirstColorBubble, Game.DanceUI.SecondColorBubble, Game.DanceUI.ThirdColorBubble, Game.DanceUI.FourthColorBubble }
            .Select(b => Play.ColourName(b.gameObject.Descendants().OfComponent<UnityEngine.UI.Image>().First().color).ToLowerInvariant()).ToList();
        Assert.DoesNotContain("?", combo);
        return combo;
    }
}
