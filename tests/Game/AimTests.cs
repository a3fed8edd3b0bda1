/*
 * Drives the aiming gun of a built game scene through taps, presses, keys, the stick and the Fire1
 * button. It checks the barrel angle, the fired ball's velocity, the swap with the bag and the
 * states that block input. Each test builds the scene and runs two frames, after which the game is
 * AIMING with a ball at Gun and one at Bag. Barrel reads degrees from straight up, growing to the
 * left: 20 is 20 degrees left and 285 is 75 degrees right.
 */
using UnityEngine;
using Xunit;
using bubbleraider.level;
using bubbleraider.level.objects;
using State = bubbleraider.level.GameWorld.GameState;

public class AimTests : EngineTest
{
    /// <summary>
    /// Unit vector 20 degrees left of up, (-sin 20, cos 20).
    /// </summary>
    private static readonly Vector3 UpLeft = new Vector3(-0.342f, 0.94f, 0);

    [Fact]
    public void a_release_fires_the_ball_off_the_wall_into_its_cell_and_the_spare_is_loaded()
    {
        GameWorld world = GameScene.Build();
        EngineHost.RunFrames(2);
        Assert.Equal(State.AIMING, world.gameplayState);
        // Both are kept so later checks can tell that the spare moved to the gun rather than a new
        // ball appearing there.
        Ball loaded = GameScene.BallAt(GameScene.Gun), spare = GameScene.BallAt(GameScene.Bag);

        // 20 degrees left of straight up: without the turn off the left wall it would land outside.
        GameScene.Tap(GameScene.Gun + UpLeft);
        // A single tap both aims and fires: the ball leaves at once and the game moves to FIRING.
        Assert.Equal(Ball.BallState.MOVING, loaded.state);
        Assert.Equal(State.FIRING, world.gameplayState);
        Assert.Equal(20f, GameScene.Barrel, 1);

        Assert.True(EngineHost.RunUntil(() => loaded.state == Ball.BallState.STOPPED));
        float left = GameObject.Find("ContainerLeft").transform.position.x;
        // The ball must end in row 0 on a board column. Its name and x follow that cell, with
        // columns 0.3 apart from the left wall, so column 4 sits 1.2 to its right.
        Assert.True(loaded.gridX >= 0 && loaded.gridY == 0);
        Assert.Equal("Ball - " + loaded.gridX + ", 0", loaded.name);
        Assert.Equal(left + loaded.gridX * 0.3f, loaded.x, 3);

        // Reloading takes several frames. The state returns to AIMING only once the former spare
        // is at the gun, and the bag then holds a new ball.
        Assert.True(EngineHost.RunUntil(() => world.gameplayState == State.AIMING && GameScene.BallAt(GameScene.Gun) == spare));
        Assert.NotNull(GameScene.BallAt(GameScene.Bag));
    }

    [Fact]
    public void A_touch_from_and_to_the_swap_hitbox_swaps_the_balls_and_one_dragged_onto_it_does_nothing()
    {
        GameWorld world = GameScene.Build();
        EngineHost.RunFrames(2);
        Ball loaded = GameScene.BallAt(GameScene.Gun), spare = GameScene.BallAt(GameScene.Bag);

        // A tap that starts and ends on the swap hitbox. Fifteen frames let the swap finish, and
        // the barrel is not turned by it.
        GameScene.Tap(GameScene.SwapPoint);
        EngineHost.RunFrames(15);
        Assert.Same(spare, GameScene.BallAt(GameScene.Gun));
        Assert.Same(loaded, GameScene.BallAt(GameScene.Bag));
        Assert.Equal(0f, GameScene.Barrel);

        // A press that starts at an aiming point, is dragged onto the hitbox and is released there
        // (false) neither swaps nor fires, and the game stays AIMING.
        GameScene.Press(GameScene.Gun + UpLeft);
        GameScene.Press(GameScene.SwapPoint);
        GameScene.Press(GameScene.SwapPoint, false);
        EngineHost.RunFrames(15);
        Assert.Same(spare, GameScene.BallAt(GameScene.Gun));
        Assert.Equal(State.AIMING, world.gameplayState);
    }

    [Fact]
    public void The_barrel_stays_within_its_limits_under_touch_keys_and_stick_and_each_control_fires()
    {
        GameWorld world = GameScene.Build();
        EngineHost.RunFrames(2);
        Ball loaded = GameScene.BallAt(GameScene.Gun);

        // Below the gun the aim holds at 15 (left) or 165 (right) degrees.
        GameScene.Press(GameScene.Gun + new Vector3(-2.5f, -0.3f, 0));
        // 75 is 90 - 15, the left limit. On the right, 165 degrees reads as 360 - (165 - 90) =
        // 285.
        Assert.Equal(75f, GameScene.Barrel, 2);
        GameScene.Press(GameScene.Gun + new Vector3(2.5f, -0.3f, 0));
        Assert.Equal(285f, GameScene.Barrel, 2);
        // Releasing the touch fires along the current aim, so dx is -sin(285°) = sin(75°) ≈ 0.966,
        // to the right.
        GameScene.Press(GameScene.Gun + new Vector3(2.5f, -0.3f, 0), false);
        Assert.Equal(Ball.BallState.MOVING, loaded.state);
        Assert.Equal(Mathf.Sin(75 * Mathf.Deg2Rad), loaded.dx, 3);
        Assert.True(EngineHost.RunUntil(() => world.gameplayState == State.AIMING && GameScene.BallAt(GameScene.Gun) != null));

        // Keys and stick turn the barrel at most 80 degrees either side of straight up; M and CROSS fire where it points.
        EngineHost.SetKey(KeyCode.A, true);
        EngineHost.RunFrames(30);
        // 325 is 35 degrees right of straight up.
        Assert.Equal(325f, GameScene.Barrel, 1);
        EngineHost.SetKey(KeyCode.A, false);
        loaded = GameScene.BallAt(GameScene.Gun);
        // M is held for a single Step, so it fires exactly once, with the same dx = -sin(Barrel)
        // rule as touch.
        EngineHost.SetKey(KeyCode.M, true);
        EngineHost.Step();
        EngineHost.SetKey(KeyCode.M, false);
        Assert.Equal(Ball.BallState.MOVING, loaded.state);
        Assert.Equal(-Mathf.Sin(GameScene.Barrel * Mathf.Deg2Rad), loaded.dx, 3);
        Assert.True(EngineHost.RunUntil(() => world.gameplayState == State.AIMING && GameScene.BallAt(GameScene.Gun) != null));

        EngineHost.SetKey(KeyCode.RightArrow, true);
        // 150 frames hold RightArrow long enough to reach the right limit of 360 - 80 = 280 and
        // stay there.
        EngineHost.RunFrames(150);
        Assert.InRange(GameScene.Barrel, 280f, 283f);
        EngineHost.SetKey(KeyCode.RightArrow, false);
        EngineHost.SetAxis("Horizontal", -1);
        // The stick at -1 reaches the 80-degree left limit. At +1 for 30 frames it comes back to
        // within 5 degrees left of straight up.
        EngineHost.RunFrames(90);
        Assert.InRange(GameScene.Barrel, 77f, 80f);
        EngineHost.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(30);
        Assert.InRange(GameScene.Barrel, 0f, 5f);
        EngineHost.SetAxis("Horizontal", 0);
        loaded = GameScene.BallAt(GameScene.Gun);
        EngineHost.SetButton("Fire1", true);
        EngineHost.Step();
        Assert.Equal(Ball.BallState.MOVING, loaded.state);
        Assert.Equal(-Mathf.Sin(GameScene.Barrel * Mathf.Deg2Rad), loaded.dx, 3);
    }

    [Fact]
    public void Touches_are_ignored_while_waiting_in_the_outro_paused_or_masked()
    {
        GameWorld world = GameScene.Build();
        EngineHost.RunFrames(2);
        Ball loaded = GameScene.BallAt(GameScene.Gun);
        // In WAITING and OUTRO a tap neither turns the barrel nor fires.
        foreach (State state in new[] { State.WAITING, State.OUTRO })
        {
            world.setGameplayState(state);
            GameScene.Tap(GameScene.Gun + UpLeft);
        }
        world.setGameplayState(State.AIMING);
        // With timeScale 0 a tap is ignored as well. Once time runs again the same tap fires,
        // which shows the earlier taps left the ball loaded.
        Time.timeScale = 0;
        GameScene.Tap(GameScene.Gun + UpLeft);
        Assert.NotEqual(Ball.BallState.MOVING, loaded.state);
        Assert.Equal(0f, GameScene.Barrel);
        Time.timeScale = 1;
        GameScene.Tap(GameScene.Gun + UpLeft);
        Assert.Equal(Ball.BallState.MOVING, loaded.state);

        // From zone 30 the mask shows until the level's bundle is loaded; this one is missing.
        EngineHost.Reset();
        // Level content is read from the Resources folder, where no zone-30 bundle is written, so
        // the level's data never loads.
        GameScene.Cdn(ResourcesFolder);
        world = GameScene.Build(zone: 30);
        world.level = 30001;
        EngineHost.RunFrames(5);
        world.setGameplayState(State.AIMING);
        // While the mask is shown, a press in AIMING leaves the barrel at 0.
        GameScene.Press(GameScene.Gun + UpLeft);
        Assert.True(world.isMaskDisplayed());
        Assert.Equal(0f, GameScene.Barrel);
    }
}
