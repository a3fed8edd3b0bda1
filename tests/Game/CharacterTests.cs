/*
 * Drives a built game scene frame by frame to check how the character reacts. The first test
 * covers the animation after a shot lands and the spare ball reloading. The second covers the
 * scare, panic count, fail-line fade and achievement log that follow from a ball sitting below the
 * fear line. Each test builds its scene with GameScene.Build and runs two frames before acting. It
 * then taps or shoots and waits on EngineHost.RunUntil.
 */
using UnityEngine;
using Xunit;
using bubbleraider.level;
using bubbleraider.level.objects;
using bubbleraider.render.screenobjects;

public class CharacterTests : EngineTest
{
    [Fact]
    public void after_a_landing_the_character_passes_once_then_idles_and_the_spare_is_loaded()
    {
        GameWorld world = GameScene.Build();
        EngineHost.RunFrames(2);
        SkeletonAnimation skeleton = GameObject.Find("Character").GetComponent<SkeletonAnimation>();
        // The loaded ball is the one at the gun's position and the spare is the one at the bag's;
        // both references are kept so the final Assert.Same can prove the spare itself moved to
        // the gun.
        Ball loaded = GameScene.BallAt(GameScene.Gun), spare = GameScene.BallAt(GameScene.Bag);

        GameScene.Tap(GameScene.Gun + Vector3.up);
        Assert.True(EngineHost.RunUntil(() => loaded.state == Ball.BallState.STOPPED));
        Assert.Equal("passing", skeleton.AnimationName);
        Assert.False(skeleton.state.GetCurrent(0).Loop);
        // The landing time is recorded; the switch to idle must come PASSING_TIME seconds later,
        // checked to one decimal place.
        float passed = Time.time;

        Assert.True(EngineHost.RunUntil(() => skeleton.AnimationName == "idle"));
        Assert.Equal(Character.PASSING_TIME, Time.time - passed, 1);
        Assert.True(skeleton.state.GetCurrent(0).Loop);
        Assert.Equal(GameWorld.GameState.AIMING, world.gameplayState);
        // Fifteen frames give the spare time to reach the gun before it is looked up there.
        EngineHost.RunFrames(15);
        Assert.Same(spare, GameScene.BallAt(GameScene.Gun));
    }

    [Fact]
    public void Balls_past_the_fear_line_scare_the_character_the_second_panic_publishes_and_the_fail_line_fades()
    {
        GameWorld world = GameScene.Build();
        EngineHost.RunFrames(2);
        Character character = GameObject.Find("Character").GetComponent<Character>();
        SpriteRenderer failLine = GameObject.Find("red_fail_line").GetComponent<SpriteRenderer>();
        Assert.Equal(0f, failLine.color.a);
        // Below the fail line (-3.305) and so below the fear line (-2.78), away from the shots.
        Ball low = GameScene.MakeBall(new Vector3(1.5f, -3.4f, 0), Ball.BallType.RED, world);

        SkeletonAnimation skeleton = character.GetComponent<SkeletonAnimation>();
        Assert.True(GameScene.Shoot(world, 90));
        Assert.True(character.Scared);
        Assert.True(EngineHost.RunUntil(() => skeleton.AnimationName == "scared"));
        Assert.Equal(1, world.panicCount);
        Assert.True(GameScene.Shoot(world, 90));
        // A second shot while the low ball remains keeps the count at 1, so staying scared does
        // not count as a new panic.
        Assert.Equal(1, world.panicCount);
        Assert.Equal(1f, failLine.color.a);

        // With the low ball gone, the next shot clears the scare. After 30 frames the idle
        // animation and a transparent fail line are expected, with no achievement logged for a
        // single panic.
        Object.Destroy(low.gameObject);
        Assert.True(GameScene.Shoot(world, 90));
        Assert.False(character.Scared);
        EngineHost.RunFrames(30);
        Assert.Equal("idle", skeleton.AnimationName);
        Assert.Equal(0f, failLine.color.a);
        Assert.DoesNotContain("Log: Achievement ACHIEVEMENT_ID_PLACEHOLDER: 100", EngineHost.Log);

        // A new low ball after the character calmed down scares it again; that second panic brings
        // the count to 2 and logs the achievement.
        GameScene.MakeBall(new Vector3(1.5f, -3.4f, 0), Ball.BallType.RED, world);
        Assert.True(GameScene.Shoot(world, 90));
        Assert.Equal(2, world.panicCount);
        Assert.Contains("Log: Achievement ACHIEVEMENT_ID_PLACEHOLDER: 100", EngineHost.Log);
    }
}
