/*
 * Runs the game from the console. Each input line is parsed into a player action, which Play turns
 * into input held over a count of fixed 1/30-second frames stepped by Engine.Frame. After each
 * accepted line a text snapshot of the scene is printed, or Usage when the line is rejected.
 * Play.Start must run before any command, since it registers and loads the scene and lets two
 * frames pass. Each action sets an input state, waits frames, then clears the state and waits one
 * more frame, while Game and Controls search the scene on every use so they still work after a
 * restart builds a new scene.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using ObreTro.TombDigger;
using Unity.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// Plays Unity's part: loads Scenes/MainScene and runs the frames from typed commands, one a line.
public static class Program
{
    /// <summary>
    /// Printed at the start, and again in place of a screen for any line that Run rejects.
    /// </summary>
    public const string Usage = "commands: wait S | move H V S | tap | hold S | touch S | click red|blue|green|pause|restart";

    public static void Main()
    {
        // With the invariant culture, numbers written by Screen, such as 0.50, use a dot on every
        // machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Play.Start();
        Console.WriteLine(Usage);
        Console.WriteLine(Play.Screen());
        // Reads until end of input, when ReadLine gives null.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // When input comes from a file or pipe, each command is echoed so the transcript shows
            // it above its screen.
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }

            Console.WriteLine(Play.Run(line) ? Play.Screen() : Usage);
        }
    }
}

// What a player does, frame by frame at a fixed frame time, and what the screen shows.
public static class Play
{
    /// <summary>
    /// At 1/30 s a frame, wait 1 runs 30 frames.
    /// </summary>
    public const float FrameTime = 1f / 30;

    public static GameManager Game => Object.FindObjectOfType<GameManager>();
    public static PlayerControler Controls => Object.FindObjectOfType<PlayerControler>();

    public static void Start()
    {
        MainScene.Register();
        SceneManager.LoadScene(MainScene.Name);
        // Lets two frames pass before the first screen is printed.
        Wait(2 * FrameTime);
    }

    public static bool Run(string line)
    {
        // Runs of spaces give no extra words. An empty line has no first word, so it falls to
        // default and prints Usage. Command names must match in lower case.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            // A wrong word count, or a number that float.TryParse rejects, fails the when clause
            // and falls to default, so no frames run.
            case "wait" when words.Length == 2 && Number(words[1], out var seconds):
                Wait(seconds);
                return true;
            case "move" when words.Length == 4 && Number(words[1], out var horizontal) && Number(words[2], out var vertical) && Number(words[3], out var seconds):
                Move(horizontal, vertical, seconds);
                return true;
            case "tap" when words.Length == 1:
                Tap();
                return true;
            case "hold" when words.Length == 2 && Number(words[1], out var seconds):
                Hold(seconds);
                return true;
            case "touch" when words.Length == 2 && Number(words[1], out var seconds):
                Touch(seconds);
                return true;
            // Click returns false only for an unknown button name.
            case "click" when words.Length == 2:
                return Click(words[1]);
            default:
                return false;
        }
    }

    public static void Wait(float seconds)
    {
        // The frame count is seconds / FrameTime rounded to a whole number, so wait 1 gives 30
        // frames and a wait of zero or less gives none.
        for (var frame = 0; frame < Math.Round(seconds / FrameTime); frame++)
        {
            Engine.Frame(FrameTime);
        }
    }

    // The joystick held at (horizontal, vertical) for the given time, then let go.
    public static void Move(float horizontal, float vertical, float seconds)
    {
        // The axes are passed on as given, with no clamping, and stay set for every frame of the
        // wait; one frame at rest follows, so scripts see the release.
        Input.SetAxis("Horizontal", horizontal);
        Input.SetAxis("Vertical", vertical);
        Wait(seconds);
        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("Vertical", 0);
        Wait(FrameTime);
    }

    /// <summary>
    /// Hold(0) still holds the button for one frame, since Hold waits at least FrameTime.
    /// </summary>
    public static void Tap() => Hold(0);

    // The Action button held for the given time, then let go.
    public static void Hold(float seconds)
    {
        Input.SetButton("Action", true);
        // Input reports down and up only in the frame the state changed. Holding for at least one
        // frame means some frame sees the press, and the frame waited after release sees the
        // button go up.
        Wait(Math.Max(seconds, FrameTime));
        Input.SetButton("Action", false);
        Wait(FrameTime);
    }

    // A finger down in the touch zone for the given time, then lifted.
    public static void Touch(float seconds)
    {
        // The finger goes to the centre of the touch zone, which is (640, 360) for the scene's
        // 1280×720 zone.
        var zone = Controls.TouchZone.rect;
        var finger = new UnityEngine.Touch { position = new Vector2(zone.x + zone.width / 2, zone.y + zone.height / 2), phase = TouchPhase.Began };
        // Began and Ended last one frame each and Stationary lasts the given time, so touch 1 runs
        // 1 + 30 + 1 = 32 frames; Moved is never sent.
        foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Stationary, TouchPhase.Ended })
        {
            finger.phase = phase;
            Input.touches = new[] { finger };
            Wait(phase == TouchPhase.Stationary ? seconds : FrameTime);
        }

        // Clearing the array afterwards keeps the Ended touch from being read again in later
        // frames.
        Input.touches = new UnityEngine.Touch[0];
    }

    // A click on a button that shows; false for a name that no button has.
    public static bool Click(string name)
    {
        // restart takes the first Button under the credits screen, which is the one MainScene
        // wires to RestartGame.
        var button = name switch
        {
            "red" => Controls.RedButton,
            "blue" => Controls.BlueButton,
            "green" => Controls.GreenButton,
            "pause" => Game.PauseButton,
            "restart" => Game.CreditsScreen.Descendants().OfComponent<Button>().First(),
            _ => null
        };
        // An unknown name gives null and returns false, so Program prints Usage instead of a
        // screen.
        if (button == null)
        {
            return false;
        }

        // A button under a hidden parent, such as restart while the credits screen is off, counts
        // as not shown. Either way one frame passes and true is returned, so a screen follows.
        if (button.gameObject.activeInHierarchy)
        {
            button.onClick.Invoke();
        }
        else
        {
            Console.WriteLine($"The {name} button is not shown.");
        }

        Wait(FrameTime);
        return true;
    }

    /// <summary>
    /// Writes three lines for the day, panic bar, light, music, loading bar, dance bubbles, buttons
    /// and player, then one line for each skeleton, phantom, tomb, gift, mole or bee found in the
    /// scene.
    /// </summary>
    public static string Screen()
    {
        var game = Game;
        var controls = Controls;
        var dayCycle = Object.FindObjectOfType<DayCycleUI>();
        var audio = game.GetComponent<AudioManager>();
        // Only shown children that have an Image count as day-cycle sprites, joined with +.
        var sprites = dayCycle.gameObject.Children().Where(c => c.activeSelf && c.GetComponent<Image>()).Select(c => c.name);
        // A bubble with alpha above 0 shows the colour name of its first descendant Image, the
        // Colour child; a hidden bubble shows -.
        var bubbles = game.DanceUI.gameObject.Children().Select(b => b.GetComponent<CanvasGroup>().alpha > 0 ? ColourName(b.Descendants().OfComponent<Image>().First().color) : "-");
        var player = controls.Player;
        // The colour buttons are reported as one, judged by RedButton alone.
        var screen = new StringBuilder()
            .Append($"[{string.Join("+", sprites)}] day {dayCycle.CounterText.text}  panic bar {game.PanicBar.fillAmount:0.00}")
            .Append(game.CreditsScreen.activeSelf ? "  CREDITS SCREEN" : "").Append(game.GamePauseReactive.Value ? "  PAUSED" : "")
            .AppendLine($"  light {game.Directional.color}  music day {audio.DaySource.volume:0.00} night {audio.NightSource.volume:0.00}")
            .Append($"loading bar {(controls.LoadingBar.gameObject.activeSelf ? controls.LoadingBar.fillAmount.ToString("0.00") : "hidden")}")
            .AppendLine($"  dance [{string.Join(" ", bubbles)}]  colour buttons {(controls.RedButton.gameObject.activeSelf ? "shown" : "hidden")}")
            .AppendLine($"player at {At(player)} facing {At(player.transform.forward)} carrying {(player.GoBeingCarried ? player.GoBeingCarried.name : "nothing")}");
        foreach (var skeleton in Object.FindObjectsOfType<Skeleton>())
        {
            screen.AppendLine($"  skeleton {skeleton.State} at {At(skeleton)}");
        }

        foreach (var phantom in Object.FindObjectsOfType<Phantom>())
        {
            screen.AppendLine($"  phantom {phantom.State} at {At(phantom)}");
        }

        foreach (var tomb in game.TombsContainer.Children())
        {
            // A container child may carry any of the three tomb components. The first one found
            // gives the state, and a child with none prints an empty state.
            var state = tomb.GetComponent<Tomb>()?.State.ToString() ?? tomb.GetComponent<SkeletonTomb>()?.State.ToString() ?? tomb.GetComponent<PhantomTomb>()?.State.ToString();
            screen.AppendLine($"  {tomb.name.Replace("(Clone)", "")} {state} at {At(tomb.transform)}");
        }

        // Gifts are found by their component, but moles and bees only by their copied names, since
        // their templates carry no component.
        foreach (var other in Object.FindObjectsOfType<Transform>().Where(t => t.GetComponent<Gift>() || t.name is "Mole(Clone)" or "Bee(Clone)"))
        {
            screen.AppendLine($"  {other.name.Replace("(Clone)", "").ToLowerInvariant()} at {At(other)}");
        }

        return screen.ToString();
    }

    /// <summary>
    /// Parses with the invariant culture whatever CurrentCulture is, so 0.5 is accepted and 0,5 is
    /// not.
    /// </summary>
    private static bool Number(string word, out float value) => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    private static string At(Component component) => At(component.transform.position);

    /// <summary>
    /// Positions print as (x, z) with one decimal; height is left out.
    /// </summary>
    private static string At(Vector3 position) => $"({position.x:0.0}, {position.z:0.0})";

    // The dance colour shown in that colour, or ? for none.
    public static string ColourName(Color colour) =>
        Enum.GetValues<PlayerControler.ButtonColors>().Where(c => Game.ColorFromEnum(c).Equals(colour)).Select(c => c.ToString()).FirstOrDefault() ?? "?";
}
