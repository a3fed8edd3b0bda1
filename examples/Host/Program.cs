// The start: a console program that plays the engine's part for the game's scripts on the engine
// stand-in. It serves the content from ./cdn, fetches the bundles as a loading screen would, loads
// the world-map scene, then the game scene of level 3001, and turns each line "x y" read from
// standard input (screen pixels, 1080 x 1920, y up from the bottom) into a tap.
// Usage: dotnet run --project examples/Host [-- prefs-folder]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using library.data;
using bubbleraider;
using bubbleraider.level;
using bubbleraider.level.objects;
using bubbleraider.render.screenobjects;

static class Program
{
    /// <summary>
    /// Zone 30 is the lowest zone for which GameWorld.Start queues the level with BAM and waits for
    /// its bundle, so this pair runs the board on downloaded sprites.
    /// </summary>
    const int Level = 3001, Zone = 30;

    static void Main(string[] args)
    {
        string here = AppContext.BaseDirectory;
        // With no argument a folder from EngineHost.NewTempFolder is used; passing the same folder
        // again points prefs and data at the same place.
        string folder = args.Length > 0 ? Path.GetFullPath(args[0]) : EngineHost.NewTempFolder("host");
        // The data folder exists before it is handed over as PersistentDataPath.
        Directory.CreateDirectory(Path.Combine(folder, "data"));
        EngineHost.EchoLog = true;
        EngineHost.PrefsFolder = folder;
        EngineHost.PersistentDataPath = Path.Combine(folder, "data");
        EngineHost.ResourcesFolders.Add(Path.Combine(here, "Resources"));
        // The server address ends in the build's timestamp, and requests to it are answered from
        // the cdn folder beside the program.
        string server = "https://cdn.studio-cdn.example/br-remastered/android/" + SystemParameters.getBuildInfo("timestamp");
        EngineHost.Redirect(server, Path.Combine(here, "cdn"));
        Console.WriteLine("# prefs and data: " + folder + "\n# content server " + server + " -> " + Path.Combine(here, "cdn"));

        // The loading screen: BAM starts, reads its version, the relic data and the manifest, then
        // fetches each outdated bundle, one per call.
        Console.WriteLine("# loading screen: BAM start-up");
        BAM bam = BAM.Instance;
        // Start-up counts as finished once the log shows the manifest line or a load error; the
        // loop below runs in both cases.
        EngineHost.RunUntil(() => Said(0, "Manifest Contains") || Said(0, "Error loading asset!"));
        while (true)
        {
            // Marks where this pass's log lines begin, so Said ignores messages from earlier
            // passes.
            int from = EngineHost.Log.Count;
            bam.checkIfBundlesNeeded();
            // A pass that starts a download waits for its result, one that only names a bundle
            // goes round again, and one that logs neither ends the loop.
            if (Said(from, "## Downloading : "))
                EngineHost.RunUntil(() => Said(from, "Download Complete: ") || Said(from, "Error loading asset!"));
            else if (!Said(from, "## BundleName:"))
                break;
        }
        PlayerPrefs.Save();

        Console.WriteLine("# world-map scene");
        MakeCamera();
        GameObject mapObject = new GameObject("MapHandle");
        MapHandle handle = mapObject.AddComponent<MapHandle>();
        // The stock areas are blank 500 x 800 sprites, one at y -4 and one at y 4, and the UI
        // background is screen-sized.
        handle.firstStockArea = WithSprite("worldmap_background_1_a", 500, 800, -4f);
        handle.lastStockArea = WithSprite("worldmap_background_2_d", 500, 800, 4f);
        handle.backgroundContainers = new GameObject("backgrounds");
        handle.uiBackground = WithSprite("ui_background", 1080, 1920, 0f);
        // Added once the handle's fields are set, because its Start hands this handle to BAM.
        mapObject.AddComponent<WorldController>();
        Transform backgrounds = handle.backgroundContainers.transform;
        // The map counts as laid out once the background container's scale is anything but 1; the
        // result says whether that happened before RunUntil stopped.
        bool laidOut = EngineHost.RunUntil(() => backgrounds.localScale.x != 1f);
        Console.WriteLine("# map " + (laidOut ? "laid out" : "NOT laid out") + ": backgrounds scaled " + F(backgrounds.localScale.x)
            + ", holding " + string.Join(", ", backgrounds.Cast<Transform>().Select(t => t.name))
            + "; scroll limits " + F(bam.LOWER_LIMIT) + " .. " + F(bam.UPPER_LIMIT) + "; MAX_ZONE " + bam.MAX_ZONE);

        EngineHost.LoadScene();
        Console.WriteLine("# game scene: level " + Level + ", zone " + Zone);
        // The game scene gets its own camera because GameWorld.Start reads Camera.main for the
        // board's centre.
        MakeCamera();
        // Bare objects with these names only; the objects below are the ones given components.
        foreach (string name in new[] { "GameDisplayContainer", "Background", "ContainerLeft", "ContainerRight", "TopWall",
            "GunBase", "spareBallShadow", "spareBall", "level_stone", "score_stone", "CounterCircle" })
            new GameObject(name);
        new GameObject("red_fail_line").AddComponent<SpriteRenderer>();
        new GameObject("Character").AddComponent<Character>();
        // A 2D collider on layer 9, moved onto the spare ball's shadow only after the walls have
        // tweened in.
        GameObject swap = new GameObject("SwapHitbox");
        swap.layer = 9;
        swap.AddComponent<BoxCollider2D>();
        GameObject gun = new GameObject("Gun");
        GameObject aim = new GameObject("targetPoint");
        aim.transform.SetParent(gun.transform);
        aim.transform.localPosition = new Vector3(0, 1, 0);
        Cannon cannon = gun.AddComponent<Cannon>();
        cannon.targetPoint = aim;
        GameObject sound = new GameObject("Sfx");
        for (int i = 0; i < 3; i++) sound.AddComponent<AudioSource>();
        sound.AddComponent<Sfx>();
        GameWorld world = new GameObject("GameWorld").AddComponent<GameWorld>();
        // Set right after AddComponent, before GameWorld.Start runs, so Start sees zone 30 and
        // queues the level.
        world.level = Level;
        world.zone = Zone;
        bool aiming = EngineHost.RunUntil(() => world.gameplayState == GameWorld.GameState.AIMING);
        EngineHost.RunFrames(40); // the walls tween in
        // Placed only now, when the board is laid out and the shadow has its final position.
        swap.transform.position = GameObject.Find("spareBallShadow").transform.position;
        Console.WriteLine("# board " + (aiming ? "laid out" : "NOT laid out") + ": state " + world.gameplayState + "; " + Balls());
        Console.WriteLine("# screen 1080 x 1920, y up. The gun is at " + OnScreen(gun) + ": tap above it to shoot that way (540 1500 is straight up).");
        Console.WriteLine("# The swap hitbox (the spare ball) is at " + OnScreen(swap) + ": tap it to swap the balls.");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Space, comma or tab separate the numbers, e.g. "540,1500"; fields past the second
            // are ignored.
            string[] xy = line.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            float x = 0, y = 0;
            // Parsed with the invariant culture, so "540.5" reads the same in any locale.
            if (xy.Length < 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                Console.WriteLine("# ? '" + line + "': want x y");
                continue;
            }
            // Captured before the tap: new board balls afterwards mean a shot, another ball
            // nearest the gun means a swap.
            string[] before = BoardNames();
            Ball loadedBefore = Nearest("Gun");
            Console.WriteLine("# tap " + F(x) + " " + F(y));
            // Press and release go in separate steps, so the touch-down and the touch-up each land
            // in a frame of their own.
            EngineHost.SetPointer(new Vector2(x, y), true);
            EngineHost.Step();
            EngineHost.SetPointer(new Vector2(x, y), false);
            EngineHost.Step();
            // Read right after the release, since only that state shows whether this tap fired.
            GameWorld.GameState after = world.gameplayState;
            // Waits at most five real seconds for the game to be back in AIMING.
            EngineHost.RunUntil(() => world.gameplayState == GameWorld.GameState.AIMING, realSeconds: 5);
            EngineHost.RunFrames(20); // the next ball moves to the gun
            // Board entries present now that were absent before the tap.
            string[] landed = BoardNames().Except(before).ToArray();
            if (after == GameWorld.GameState.FIRING)
                Console.WriteLine("# shot at angle " + F(cannon.currentAngle) + ": landed " + (landed.Length > 0 ? string.Join(", ", landed) : "nowhere"));
            else if (Nearest("Gun") != loadedBefore)
                Console.WriteLine("# swapped the loaded and the spare ball");
            else
                Console.WriteLine("# no shot, no swap (state " + after + ")");
            Console.WriteLine("# state " + world.gameplayState + "; " + Balls());
        }
        PlayerPrefs.Save();
        Console.WriteLine("# end of input");
    }

    static bool Said(int from, string text)
    {
        // True when any log line from index from onwards contains the text.
        return EngineHost.Log.Skip(from).Any(l => l.Contains(text));
    }

    static void MakeCamera()
    {
        GameObject cam = new GameObject("Main Camera");
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 0, -10);
    }

    static GameObject WithSprite(string name, int width, int height, float y)
    {
        GameObject go = new GameObject(name);
        Texture2D texture = new Texture2D(width, height) { name = name };
        // A blank width x height texture with its pivot in the centre, so the sprite is centred on
        // the object.
        go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
        go.transform.position = new Vector3(0, y, 0);
        return go;
    }

    static string[] BoardNames()
    {
        // makeBall names every new ball "Ball", so any other name counts as a board ball, listed
        // with its colour.
        return UnityEngine.Object.FindObjectsOfType<Ball>().Where(b => b.name != "Ball").Select(b => b.name + " (" + b.type + ")").ToArray();
    }

    /// <summary>The ball not yet on the board nearest the object: at "Gun" the loaded one, at "spareBallShadow" the spare.</summary>
    static Ball Nearest(string where)
    {
        Vector3 p = GameObject.Find(where).transform.position;
        // Ordered by squared distance, which ranks the same as distance; FirstOrDefault gives null
        // when no ball is named "Ball".
        return UnityEngine.Object.FindObjectsOfType<Ball>().Where(b => b.name == "Ball")
            .OrderBy(b => (b.x - p.x) * (b.x - p.x) + (b.y - p.y) * (b.y - p.y)).FirstOrDefault();
    }

    static string Balls()
    {
        Ball loaded = Nearest("Gun"), spare = Nearest("spareBallShadow");
        return "loaded " + (loaded == null ? "none" : loaded.type.ToString()) + ", spare " + (spare == null ? "none" : spare.type.ToString())
            + "; board " + BoardNames().Length + " balls";
    }

    static string OnScreen(GameObject go)
    {
        // Screen pixels with y up from the bottom, the same frame the input lines use, rounded to
        // whole pixels.
        Vector3 s = Camera.main.WorldToScreenPoint(go.transform.position);
        return F((float)Math.Round(s.x)) + " " + F((float)Math.Round(s.y));
    }

    static string F(float v)
    {
        // Up to three decimals with trailing zeros dropped, e.g. 1.5 gives "1.5" and 2 gives "2",
        // with a point in any locale.
        return v.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
