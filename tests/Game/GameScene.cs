using System.IO;
using UnityEngine;
using bubbleraider;
using bubbleraider.level;
using bubbleraider.level.objects;
using bubbleraider.render.screenobjects;
using library.render;

/// <summary>
/// Builds the objects a game scene holds for GameWorld and plays touches on it.
/// </summary>
static class GameScene
{
    /// <summary>Where the swap hitbox sits: on the spare ball's bag as init places it.</summary>
    public static readonly Vector3 SwapPoint = new Vector3(1.175f, -4.72f, 0);

    public static GameWorld Build(int zone = 1, bool sfx = false)
    {
        new GameObject("Camera").AddComponent<Camera>();
        foreach (string n in new[] { "GameDisplayContainer", "Background", "ContainerLeft", "ContainerRight", "TopWall",
                                     "GunBase", "spareBallShadow", "spareBall", "level_stone", "score_stone", "CounterCircle" })
            new GameObject(n);
        new GameObject("red_fail_line").AddComponent<SpriteRenderer>();
        new GameObject("Character").AddComponent<Character>();
        GameObject swap = new GameObject("SwapHitbox") { layer = 9 };
        swap.transform.position = SwapPoint;
        swap.AddComponent<BoxCollider2D>();
        GameObject gun = new GameObject("Gun"), target = new GameObject("target");
        target.transform.SetParent(gun.transform);
        target.transform.localPosition = Vector3.up;
        gun.AddComponent<Cannon>().targetPoint = target;
        if (sfx)
        {
            GameObject s = new GameObject("Sfx");
            s.AddComponent<AudioSource>();
            s.AddComponent<AudioSource>();
            s.AddComponent<Sfx>();
        }
        GameWorld world = new GameObject("GameWorld").AddComponent<GameWorld>();
        world.zone = zone;
        return world;
    }

    /// <summary>A display over the scene, set up as GameWorld.Start sets up its own (centre 0, campaign).</summary>
    public static GameDisplayContainer Display(GameWorld world)
    {
        GameDisplayContainer display = new GameDisplayContainer(world);
        display.setCenterPoint(0);
        display.setWidth(display.PLAY_AREA_WIDTH);
        display.setGameType(GameWorld.GameType.CAMPAIGN);
        return display;
    }

    /// <summary>
    /// Offline, with the build's content folder (BAM's CDN path for build 777) read from a folder under
    /// Resources; gives that folder.
    /// </summary>
    public static string Cdn(string resourcesFolder)
    {
        EngineHost.Reachable = false;
        File.WriteAllText(Path.Combine(resourcesFolder, "buildinfo.txt"), "777,r1,p");
        string cdn = Directory.CreateDirectory(Path.Combine(resourcesFolder, "cdn")).FullName;
        EngineHost.Redirect("https://cdn.studio-cdn.example/br-remastered/android/777", cdn);
        return cdn;
    }

    /// <summary>The barrel's turn, 0 straight up, 90 - the aim angle (read within 0..360).</summary>
    public static float Barrel { get { return GameObject.Find("Gun").transform.localEulerAngles.z; } }

    public static Vector3 Gun { get { return GameObject.Find("Gun").transform.position; } }

    public static Vector3 Bag { get { return GameObject.Find("spareBallShadow").transform.position; } }

    /// <summary>Asserts two positions agree to a thousandth.</summary>
    public static void Near(Vector3 expected, Vector3 actual)
    {
        Xunit.Assert.True((expected - actual).magnitude < 0.001f, "expected " + expected + ", got " + actual);
    }

    /// <summary>The ball whose centre is at p (x, y), or null.</summary>
    public static Ball BallAt(Vector3 p)
    {
        foreach (Ball b in Object.FindObjectsOfType<Ball>())
            if (Mathf.Abs(b.x - p.x) < 0.01f && Mathf.Abs(b.y - p.y) < 0.01f) return b;
        return null;
    }

    /// <summary>Holds (or releases) the pointer at the world point for one frame.</summary>
    public static void Press(Vector3 world, bool pressed = true)
    {
        EngineHost.SetPointer(Camera.main.WorldToScreenPoint(world), pressed);
        EngineHost.Step();
    }

    /// <summary>A press at the world point for one frame, then its release.</summary>
    public static void Tap(Vector3 world)
    {
        Press(world);
        Press(world, false);
    }

    /// <summary>Fires at the cannon angle (90 straight up, less to the left) and plays until the game aims again with the next ball at the gun.</summary>
    public static bool Shoot(GameWorld world, float angle)
    {
        float r = (angle - 90) * Mathf.Deg2Rad;
        Tap(Gun + new Vector3(Mathf.Sin(r), Mathf.Cos(r), 0));
        return EngineHost.RunUntil(() => world.gameplayState == GameWorld.GameState.AIMING && BallAt(Gun) != null);
    }

    /// <summary>A board ball as a level would place it: its own renderer, a "graphic" child with renderer and animator.</summary>
    public static Ball MakeBall(Vector3 position, Ball.BallType type, GameWorld world = null, string theme = "", int pathPrefix = 0)
    {
        GameObject root = new GameObject("Ball");
        root.AddComponent<SpriteRenderer>();
        GameObject graphic = new GameObject("graphic");
        graphic.transform.SetParent(root.transform);
        graphic.AddComponent<SpriteRenderer>();
        graphic.AddComponent<Animator>();
        root.transform.position = position;
        Ball ball = root.AddComponent<Ball>();
        ball.type = type;
        ball.theme = theme;
        ball.pathPrefix = pathPrefix;
        ball.setSpriteCollection(new SpriteCollection("Textures/bubbles", null, null));
        ball.init(world);
        return ball;
    }
}
