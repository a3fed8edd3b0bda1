/*
 * Checks single Ball objects and the ball effects of GameDisplayContainer. It covers movement,
 * falling and deletion, the shine sequence, sprite choice, the type-character code and type
 * classes, graphic wobble and warp, timed collider removal, and effect placement with sound. Balls
 * come from GameScene.MakeBall and are driven by EngineHost frames. Much of a ball's look lives on
 * its child named "graphic".
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using bubbleraider;
using bubbleraider.level;
using bubbleraider.level.objects;
using Type = bubbleraider.level.objects.Ball.BallType;

public class BallTests : EngineTest
{
    /// <summary>
    /// The child holding the ball's sprite and animator, and its collider once one is added.
    /// </summary>
    private static Transform Graphic(Ball ball) { return ball.transform.FindChild("graphic"); }

    [Fact]
    public void a_ball_moves_by_dx_dy_stops_and_falls_ever_faster_until_destroyed_below_minus_4()
    {
        Ball ball = GameScene.MakeBall(Vector3.zero, Type.RED);
        EngineHost.RunFrames(1);
        // A new ball settles in STOPPED after its first frame.
        Assert.Equal(Ball.BallState.STOPPED, ball.state);

        ball.dx = 1;
        ball.dy = 0.5f;
        ball.setState(Ball.BallState.MOVING);
        EngineHost.RunFrames(10);
        // Ten frames leave the ball at (1.1, 0.55), the same 2:1 ratio as dx to dy.
        Assert.Equal(1.1f, ball.x, 4);
        Assert.Equal(0.55f, ball.y, 4);
        ball.setState(Ball.BallState.STOPPED);
        EngineHost.RunFrames(1);
        // Stopping clears the velocity as well as the motion.
        Assert.Equal((0f, 0f), (ball.dx, ball.dy));

        ball.setState(Ball.BallState.FALLING);
        float[] y = new float[4];
        for (int i = 0; i < 4; i++) { EngineHost.Step(); y[i] = ball.y; }
        // Each step drops further than the one before, so the fall speeds up, while x stays where
        // the move left it.
        Assert.True(y[1] - y[2] < y[2] - y[3] && y[0] - y[1] < y[1] - y[2]);
        Assert.Equal(1.1f, ball.x, 4);
        // ball == null uses Unity's overloaded equality, which is true once the object is
        // destroyed. The C# reference still serves getState, which reads DELETING.
        Assert.True(EngineHost.RunUntil(() => ball == null));
        Assert.Equal(Ball.BallState.DELETING, ball.getState());
    }

    [Fact]
    public void A_shining_ball_turns_clear_hides_after_its_delay_and_waits()
    {
        Ball ball = GameScene.MakeBall(Vector3.zero, Type.RED);
        EngineHost.RunFrames(1);
        Renderer own = ball.GetComponent<Renderer>(), graphic = Graphic(ball).GetComponent<Renderer>();

        ball.playShine(2);
        Assert.True(Graphic(ball).GetComponent<Animator>().GetBool("shine"));
        EngineHost.RunFrames(16);
        // After 16 frames the ball's own renderer is fully transparent but still on. It is
        // switched off one frame later while the graphic stays visible.
        Assert.Equal(0f, own.material.color.a);
        Assert.True(own.enabled && graphic.enabled);
        EngineHost.RunFrames(1);
        Assert.False(own.enabled);
        Assert.True(graphic.enabled);
        // The graphic hides when the ball reaches Waiting. Counting the first frame this happens
        // at frame 29, which is 11 frames after the own renderer went off (1 + 16 + 1 = 18).
        Assert.True(EngineHost.RunUntil(() => ball.state == Ball.BallState.Waiting));
        Assert.False(graphic.enabled);
        Assert.Equal(29, Time.frameCount);
    }

    [Fact]
    public void The_sprite_comes_by_path_prefix_then_theme_then_type_stone_always_plain()
    {
        // Only these names exist as sprites under Textures/bubbles.
        foreach (string name in new[] { "ball_0", "ball_1", "ball_8", "jungle_ball_0", "jungle_ball_8", "sprites_bubbles_2_1" })
            WriteResource("Textures/bubbles/" + name + ".png", "x");
        Func<Ball, string> sprite = b => Graphic(b).GetComponent<SpriteRenderer>().sprite.name;

        // Jungle has a themed red sprite, while desert falls back to the plain ball_0. A path
        // prefix switches to the sprites_bubbles_<prefix>_<index> set, with red at index 0 and
        // green at 1. STONE takes ball_8 even in jungle.
        Assert.Equal("jungle_ball_0", sprite(GameScene.MakeBall(Vector3.zero, Type.RED, theme: "jungle")));
        Assert.Equal("ball_0", sprite(GameScene.MakeBall(Vector3.zero, Type.RED, theme: "desert")));
        Assert.Equal("sprites_bubbles_2_1", sprite(GameScene.MakeBall(Vector3.zero, Type.GREEN, theme: "jungle", pathPrefix: 2)));
        Assert.Equal("ball_8", sprite(GameScene.MakeBall(Vector3.zero, Type.STONE, theme: "jungle")));
        // A black hole gets a looping skeleton animation on the graphic's child "anim".
        Transform anim = Graphic(GameScene.MakeBall(Vector3.zero, Type.BLACKHOLE)).FindChild("anim");
        Assert.Equal("animation", anim.GetComponent<SkeletonAnimation>().AnimationName);
        Assert.True(anim.GetComponent<SkeletonAnimation>().loop);
    }

    [Fact]
    public void Type_characters_round_trip_and_only_plain_colours_load_while_specials_are_special()
    {
        Ball ball = new GameObject("Ball").AddComponent<Ball>();
        // This walks every BallType value, so the checks depend on the enum's declaration order.
        // BOMB through MIRRORBALL is the special range, and every type up to VIOLET may go into
        // the cannon.
        foreach (Type type in Enum.GetValues(typeof(Type)))
        {
            string c = Ball.getCharFromType((int)type);
            // METEOR has no character. Every other type maps to one that reads back to the same
            // type.
            if (type == Type.METEOR)
                Assert.Equal(string.Empty, c);
            else
                Assert.Equal((int)type, Ball.getTypeFromChar(c));
            ball.type = type;
            Assert.Equal(type >= Type.BOMB && type <= Type.MIRRORBALL, ball.isSpecial());
            Assert.Equal(type <= Type.VIOLET, ball.canBeAddedToCannon());
        }
        // An unknown character gives -1, and "s" and ">" are the characters for STONE and
        // BLACKHOLE.
        Assert.Equal(-1, Ball.getTypeFromChar("z"));
        Assert.Equal(Type.STONE, (Type)Ball.getTypeFromChar("s"));
        Assert.Equal(Type.BLACKHOLE, (Type)Ball.getTypeFromChar(">"));
        ball.type = Type.RAINBOW;
        Assert.True(ball.isSpecialException(Type.BOMB));
        Assert.False(ball.isSpecialException(Type.RAINBOW));
    }

    [Fact]
    public void Wobble_moves_the_graphic_and_back_warp_pulls_it_in_small_and_a_collider_goes_after_its_delay()
    {
        Ball ball = GameScene.MakeBall(new Vector3(1, 0, 0), Type.RED);
        EngineHost.RunFrames(1);
        Transform graphic = Graphic(ball);

        // At distance 1 the push is 20 / 1 / 500 = 0.04 along the offset.
        ball.wobble(Vector2.zero);
        // The ball sits at distance 1 from the wobble's source at the origin. Six frames reach the
        // full push of 0.04, and by 13 frames the graphic is back on the ball.
        EngineHost.RunFrames(6);
        Assert.Equal(0.04f, graphic.localPosition.magnitude, 3);
        EngineHost.RunFrames(7);
        Assert.Equal(0f, graphic.localPosition.magnitude, 4);

        // The warp pulls the graphic toward the point. From the ball at (1, 0) to (0, 1) the local
        // offset is (-1, 1), with z -1, and after 16 frames the graphic is shrunk to 0.1.
        ball.blackholeWarp2(new Vector3(0, 1, 0));
        EngineHost.RunFrames(16);
        GameScene.Near(new Vector3(-1, 1, -1), graphic.localPosition);
        GameScene.Near(Vector3.one * 0.1f, graphic.localScale);

        // removeCollider(0.5f) keeps the collider for at least 20 frames and has removed it by
        // frame 32, so the removal is delayed.
        ball.addCollider();
        ball.removeCollider(0.5f);
        EngineHost.RunFrames(20);
        Assert.NotNull(graphic.GetComponent<CircleCollider2D>());
        EngineHost.RunFrames(12);
        Assert.Null(graphic.GetComponent<CircleCollider2D>());
    }

    [Fact]
    public void a_ball_effect_is_placed_restarted_and_its_sound_played()
    {
        WriteResource("Audio/bomb_explosion_06.wav", "x");
        WriteResource("Audio/lightning_bubble.wav", "x");
        // With sfx the scene gets an Sfx object whose AudioSources play the clips written above.
        // playing is true when any source is playing the named clip.
        GameWorld world = GameScene.Build(sfx: true);
        EngineHost.RunFrames(2);
        GameDisplayContainer display = GameScene.Display(world);
        display.init();
        Func<string, bool> playing = clip => GameObject.Find("Sfx").GetComponents<AudioSource>().Any(s => s.isPlaying && s.clip.name == clip);

        display.playBallEffect(GameScene.MakeBall(new Vector3(1.2f, 0.5f, 0), Type.RED, world), GameDisplayContainer.BallFX.BOMB);
        SkeletonAnimation bomb = GameObject.Find("Bomb Effect").GetComponent<SkeletonAnimation>();
        // The bomb effect sits at the ball's x and y with z -2.
        GameScene.Near(new Vector3(1.2f, 0.5f, -2), bomb.transform.position);
        Assert.Equal("animation", bomb.AnimationName);
        Assert.True(playing("bomb_explosion_06"));

        display.playBallEffect(GameScene.MakeBall(new Vector3(1.2f, -1, 0), Type.RED, world), GameDisplayContainer.BallFX.LIGHTNING);
        // The lightning effect keeps the ball's y but is placed at x 0, unlike the bomb.
        GameScene.Near(new Vector3(0, -1, -2), GameObject.Find("Lightning Effect").transform.position);
        Assert.True(playing("lightning_bubble"));

        EngineHost.RunFrames(30);
        // The same Bomb Effect object is reused. It moves to the new ball, and its track restarts
        // at the current time.
        display.playBallEffect(GameScene.MakeBall(new Vector3(-1, 2, 0), Type.RED, world), GameDisplayContainer.BallFX.BOMB);
        GameScene.Near(new Vector3(-1, 2, -2), bomb.transform.position);
        Assert.Equal(Time.time, bomb.state.GetCurrent(0).StartTime);
    }
}
