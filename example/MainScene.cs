/*
 * Creates every object of the main scene in code and links them through their public fields.
 * Templates for the gift, walkers, tomb kinds, mole and bee sit under one inactive holder, while
 * the tombs, player, camera, canvas, trigger zones and music sources are live. Register stores a
 * builder under Name in Engine.Scenes, so loading that name, as Play.Start does, builds the scene
 * and calls StartGame on the GameManager that Build returns. Each object is made before any field
 * that points at it, so the templates come before the tombs and the player comes before the camera
 * and controls.
 */
using System.Collections.Generic;
using ObreTro.TombDigger;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

// Builds Scenes/MainScene in code, as the engine would load it, with blank placeholder objects for the art.
// The graveyard lies on the ground (x, z) from -12 to 12; the camera looks down on it from the south.
public static class MainScene
{
    /// <summary>
    /// The key under which Register stores the builder and the name Play.Start passes to
    /// SceneManager.LoadScene; the two must match for the load to find this scene.
    /// </summary>
    public const string Name = "Scenes/MainScene";

    // RestartGame loads the scene afresh; after each load the game starts, as the menu's Play button would.
    public static void Register() => Engine.Scenes[Name] = () => Build().StartGame();

    /// <summary>
    /// Play later reaches these objects through the returned GameManager's fields or by searching
    /// the scene by type and by name.
    /// </summary>
    public static GameManager Build()
    {
        // Turning the holder off leaves every template under it inactive in the hierarchy, so the
        // templates stay out of play; Play.Screen looks for copies of them by the "(Clone)"
        // suffix.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // One Particles object under the holder serves as the particle template for both walkers,
        // both tomb kinds and all six tombs.
        var particles = Child("Particles", prefabs);

        var gift = Child("Gift", prefabs).AddComponent<Gift>();
        Box(gift.gameObject, Vector3.one * 0.5f);
        // Passing false hides a child from the start, so the gift's floating particle starts off;
        // the gift's collider is a cube 0.5 wide.
        gift.FloatingParticle = Child("FloatingParticle", gift.gameObject, false);

        var skeleton = Child("Skeleton", prefabs).AddComponent<Skeleton>();
        Walker(skeleton.gameObject);
        // The skeleton's living look, with its Animator, starts hidden while CorpseRenderer starts
        // shown, so a copy starts with only the corpse showing; the phantom below is set up the
        // same way.
        skeleton.SkeletonRenderer = Child("SkeletonRenderer", skeleton.gameObject, false);
        skeleton.SkeletonRenderer.AddComponent<Animator>();
        skeleton.CorpseRenderer = Child("CorpseRenderer", skeleton.gameObject);
        skeleton.CorpseSpawnParticle = particles;

        var phantom = Child("Phantom", prefabs).AddComponent<Phantom>();
        Walker(phantom.gameObject);
        phantom.PhantomRenderer = Child("PhantomRenderer", phantom.gameObject, false);
        phantom.CorpseRenderer = Child("CorpseRenderer", phantom.gameObject);
        phantom.CorpseSpawnParticle = particles;
        // The gift template is the only entry added to the phantom's GiftPrefabs list here.
        phantom.GiftPrefabs.Add(gift);

        var skeletonTomb = Child("SkeletonTomb", prefabs).AddComponent<SkeletonTomb>();
        Box(skeletonTomb.gameObject, new Vector3(1, 1, 2));
        // Only OpenedEmpty starts active, so a fresh skeleton tomb shows as opened and empty, and
        // the other three looks start hidden.
        skeletonTomb.OpenedEmptyStateGo = Child("OpenedEmpty", skeletonTomb.gameObject);
        skeletonTomb.OpenedFullStateGo = Child("OpenedFull", skeletonTomb.gameObject, false);
        skeletonTomb.ClosedStateGo = Child("Closed", skeletonTomb.gameObject, false);
        skeletonTomb.ClosedWithWoodStateGo = Child("ClosedWithWood", skeletonTomb.gameObject, false);
        skeletonTomb.Particles = particles;

        var phantomTomb = Child("PhantomTomb", prefabs).AddComponent<PhantomTomb>();
        Box(phantomTomb.gameObject, new Vector3(1, 1, 2));
        // As with the skeleton tomb, only OpenedEmpty starts shown; the closed looks with stone,
        // nice flowers or destroyed flowers all start hidden.
        phantomTomb.OpenedEmptyStateGo = Child("OpenedEmpty", phantomTomb.gameObject);
        phantomTomb.OpenedFullStateGo = Child("OpenedFull", phantomTomb.gameObject, false);
        phantomTomb.ClosedStateGo = Child("Closed", phantomTomb.gameObject, false);
        phantomTomb.ClosedWithStoneStateGo = Child("ClosedWithStone", phantomTomb.gameObject, false);
        phantomTomb.ClosedNiceFlowsersStateGo = Child("ClosedWithNiceFlowers", phantomTomb.gameObject, false);
        phantomTomb.ClosedDestroyedFlowersStateGo = Child("ClosedWithDestroyedFlowers", phantomTomb.gameObject, false);
        phantomTomb.Particles = particles;

        var tombs = new GameObject("Tombs");
        // Two rows of three at x −4, 0, 4 and z −3 and 3. Each 1×1×2 box runs along z, so the tomb
        // at (0, −3) covers z −4 to −2, and a 1-unit box at the origin, reaching 0.5 each way,
        // touches neither row.
        foreach (var (x, z) in new[] { (-4, -3), (0, -3), (4, -3), (-4, 3), (0, 3), (4, 3) })
        {
            var tomb = Child("Tomb", tombs).AddComponent<Tomb>();
            tomb.transform.position = new Vector3(x, 0, z);
            Box(tomb.gameObject, new Vector3(1, 1, 2));
            // Every tomb starts in its Normal look with Opened hidden.
            tomb.NormalStateGo = Child("Normal", tomb.gameObject);
            tomb.OpenedStateGo = Child("Opened", tomb.gameObject, false);
            tomb.Particles = particles;
            // Each tomb gets both tomb templates; Play.Screen reads the container's children
            // through any of the Tomb, SkeletonTomb or PhantomTomb components and strips "(Clone)"
            // from their names.
            tomb.SkeletonTombPrefab = skeletonTomb;
            tomb.PhantomTombPrefab = phantomTomb;
        }

        // With no position set, the player stands at the origin, between the two rows of tombs.
        var player = new GameObject("Player").AddComponent<PlayerManager>();
        player.gameObject.AddComponent<Animator>();
        Box(player.gameObject, Vector3.one);

        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        // Pitched 55° about x, the camera looks down and north. Its forward is (0, −sin 55°, cos
        // 55°) ≈ (0, −0.82, 0.57), so from y 10 that ray meets the ground after about 12.2 units,
        // at z ≈ −7 + 7.0 = 0, where the player starts.
        camera.transform.position = new Vector3(0, 10, -7);
        camera.transform.rotation = Quaternion.Euler(new Vector3(55, 0, 0));
        camera.gameObject.AddComponent<CameraFollower>().ObjectToFollow = player.gameObject;

        var canvas = new GameObject("Canvas");
        var controls = Child("Controls", canvas).AddComponent<PlayerControler>();
        controls.Player = player;
        controls.MainCamera = camera;
        // The loading bar and the three colour buttons start hidden, and Play.Click refuses them
        // while they stay inactive.
        controls.LoadingBar = Child("LoadingBar", canvas, false).AddComponent<Image>();
        controls.TouchZone = Child("TouchZone", canvas).AddComponent<RectTransform>();
        // The touch zone covers the whole 1280×720 screen from (0, 0); Play.Touch puts its finger
        // at the centre, (640, 360).
        controls.TouchZone.rect = new Rect(0, 0, 1280, 720);
        controls.RedButton = Child("RedButton", canvas, false).AddComponent<Button>();
        controls.BlueButton = Child("BlueButton", canvas, false).AddComponent<Button>();
        controls.GreenButton = Child("GreenButton", canvas, false).AddComponent<Button>();

        // Morning is the only sprite shown at first, so Play.Screen starts with [Morning]. The
        // Counter child holds a Text, not an Image, so Screen leaves it out of that list.
        var dayCycle = Child("DayCycle", canvas).AddComponent<DayCycleUI>();
        dayCycle.MorningSprite = Child("Morning", dayCycle.gameObject).AddComponent<Image>();
        dayCycle.NoonSprite = Child("Noon", dayCycle.gameObject, false).AddComponent<Image>();
        dayCycle.EveningSprite = Child("Evening", dayCycle.gameObject, false).AddComponent<Image>();
        dayCycle.SunDawnSprite = Child("Sundawn", dayCycle.gameObject, false).AddComponent<Image>();
        dayCycle.MidnightSprite = Child("MidNight", dayCycle.gameObject, false).AddComponent<Image>();
        dayCycle.SunsetSprite = Child("Sunset", dayCycle.gameObject, false).AddComponent<Image>();
        dayCycle.CounterText = Child("Counter", dayCycle.gameObject).AddComponent<Text>();

        var game = new GameObject("GameManager").AddComponent<GameManager>();
        game.Waves = new List<GameManager.Wave>
        {
            new GameManager.Wave { NumberOfSkeletons = 2, NumberOfGhosts = 1 },
            new GameManager.Wave { NumberOfSkeletons = 3, NumberOfGhosts = 2 }
        };
        // At Play's frame time of 1/30 s, a 20-second period lasts 600 frames.
        game.SecondsPerPeriod = 20;
        // Each Color32 turns into a Color by dividing by 255, so red becomes about (0.86, 0.20,
        // 0.20). Play.ColourName names a dance bubble by the first button colour whose
        // ColorFromEnum equals the bubble's colour exactly.
        game.RedColor = new Color32(220, 50, 50, 255);
        game.BlueColor = new Color32(50, 90, 220, 255);
        game.GreenColor = new Color32(60, 190, 80, 255);
        game.SkeletonPrefab = skeleton;
        game.PhantomPrefab = phantom;
        // Mole and Bee are bare objects with no component, and Play.Screen finds their copies only
        // by the names Mole(Clone) and Bee(Clone), so renaming them hides the copies from that
        // listing.
        game.MolePrefab = Child("Mole", prefabs);
        game.BeePrefab = Child("Bee", prefabs);
        game.TombsContainer = tombs;
        game.Directional = new GameObject("Directional Light").AddComponent<Light>();
        game.PanicBar = Child("PanicBar", canvas).AddComponent<Image>();
        game.PauseButton = Child("PauseButton", canvas).AddComponent<Button>();
        // The credits screen starts hidden, and its restart button with it. Play.Click reaches
        // that button as the first Button under CreditsScreen and refuses it until the screen is
        // shown.
        game.CreditsScreen = Child("CreditsScreen", canvas, false);
        Child("RestartButton", game.CreditsScreen).AddComponent<Button>().onClick.AddListener(game.RestartGame);

        game.DanceUI = Child("DanceUI", canvas).AddComponent<DanceUI>();
        // Four bubbles, Bubble1 to Bubble4, each start invisible through a CanvasGroup alpha of 0
        // and carry a Colour child. Play.Screen counts a bubble as shown when its alpha is above
        // 0, and it reads the colour from the first Image among the bubble's descendants: the
        // Colour child, since Descendants leaves out the bubble itself.
        var bubbles = new Image[4];
        for (var i = 0; i < bubbles.Length; i++)
        {
            bubbles[i] = Child("Bubble" + (i + 1), game.DanceUI.gameObject).AddComponent<Image>();
            bubbles[i].gameObject.AddComponent<CanvasGroup>().alpha = 0;
            Child("Colour", bubbles[i].gameObject).AddComponent<Image>();
        }

        (game.DanceUI.FirstColorBubble, game.DanceUI.SecondColorBubble, game.DanceUI.ThirdColorBubble, game.DanceUI.FourthColorBubble) =
            (bubbles[0], bubbles[1], bubbles[2], bubbles[3]);

        // Escape zones along the graveyard's edges, spawn zones inside it.
        game.NorthEscape = Zone("NorthEscape", new Vector3(0, 0, 14), new Vector3(30, 2, 2));
        // Like NorthEscape above, each escape strip is 30 long and 2 thick, centred 14 from the
        // middle. NorthEscape spans x −15 to 15 and z 13 to 15, so all four strips lie just
        // outside the −12 to 12 ground and overlap at the corners.
        game.SouthEscape = Zone("SouthEscape", new Vector3(0, 0, -14), new Vector3(30, 2, 2));
        game.EastEscape = Zone("EastEscape", new Vector3(14, 0, 0), new Vector3(2, 2, 30));
        game.WestEscape = Zone("WestEscape", new Vector3(-14, 0, 0), new Vector3(2, 2, 30));
        // The spawn strips sit inside the ground. NorthSpawn spans x −8 to 8 and z 7 to 9, beyond
        // the tomb row at z 2 to 4. EastSpawn spans x 8 to 10 and z −5 to 5, outside the tombs' x
        // range of −4.5 to 4.5.
        game.NorthSpawn = Zone("NorthSpawn", new Vector3(0, 0, 8), new Vector3(16, 1, 2));
        game.SouthSpawn = Zone("SouthSpawn", new Vector3(0, 0, -8), new Vector3(16, 1, 2));
        game.EastSpawn = Zone("EastSpawn", new Vector3(9, 0, 0), new Vector3(2, 1, 10));
        game.WestSpawn = Zone("WestSpawn", new Vector3(-9, 0, 0), new Vector3(2, 1, 10));

        // The AudioManager shares the GameManager's object, which is how Play.Screen finds it; its
        // day and night sources are child objects there.
        var audio = game.gameObject.AddComponent<AudioManager>();
        audio.DaySource = Child("DayMusic", game.gameObject).AddComponent<AudioSource>();
        audio.NightSource = Child("NightMusic", game.gameObject).AddComponent<AudioSource>();
        return game;
    }

    /// <summary>
    /// Creates a named object under parent and sets only its own active flag. A child made active
    /// under an inactive parent, as every template is, still stays inactive in the hierarchy.
    /// </summary>
    private static GameObject Child(string name, GameObject parent, bool active = true)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.SetActive(active);
        return child;
    }

    /// <summary>
    /// The collider's center stays at zero, so the box is centred on the object's own position.
    /// </summary>
    private static BoxCollider Box(GameObject gameObject, Vector3 size)
    {
        var box = gameObject.AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    /// <summary>
    /// Skeletons and phantoms both get a one-unit box and an agent at speed 2.5, which is about
    /// 0.083 units a frame at Play's 1/30 s frame time.
    /// </summary>
    private static void Walker(GameObject gameObject)
    {
        Box(gameObject, Vector3.one);
        gameObject.AddComponent<NavMeshAgent>().speed = 2.5f;
    }

    /// <summary>
    /// Each zone is its own root object holding only a trigger box, so Physics.SendTriggerEnters
    /// raises that object's TriggerEntered when another collider starts to overlap it.
    /// </summary>
    private static Collider Zone(string name, Vector3 position, Vector3 size)
    {
        var zone = Box(new GameObject(name), size);
        zone.transform.position = position;
        zone.isTrigger = true;
        return zone;
    }
}
