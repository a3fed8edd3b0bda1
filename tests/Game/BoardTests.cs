/*
 * Checks how GameDisplayContainer lays out the board. Sprites come from Resources, or from zone 30
 * on from the level's bundle. It covers wall, gun and bag positions, conversion between grid cells
 * and world positions, snapping a ball into its cell, the ceiling per game type, and the
 * background and container numbers per zone. The grid has 13 columns of balls 0.3 wide, and a row
 * holds only columns of its own parity.
 */
using System.IO;
using UnityEngine;
using Xunit;
using bubbleraider.level;
using bubbleraider.level.objects;

public class BoardTests : EngineTest
{
    /// <summary>
    /// GameObject.Find gives null for a missing name, so a layout that lacks the object fails here
    /// with a null reference.
    /// </summary>
    private static Sprite SpriteOf(string name)
    {
        return GameObject.Find(name).GetComponent<SpriteRenderer>().sprite;
    }

    [Fact]
    public void the_board_is_laid_out_with_sprites_from_Resources()
    {
        // A zone-1 level reads background_1 and the three container_1 parts from these Resources
        // paths.
        WriteResource("Textures/backgrounds/background_1.png", "x");
        foreach (string part in new[] { "0", "1", "2" })
            WriteResource("Textures/containers/container_1/container_1_" + part + ".png", "x");
        GameScene.Build(zone: 1);
        // Forty frames give the walls' tween time to reach their final places.
        EngineHost.RunFrames(40);

        Assert.Equal("background_1", SpriteOf("Background").name);
        // The container parts are ordered top, left, right: part 0 is the top wall, 1 the left
        // wall and 2 the right wall.
        Assert.Equal("container_1_1", SpriteOf("ContainerLeft").name);
        Assert.Equal("container_1_2", SpriteOf("ContainerRight").name);
        Assert.Equal("container_1_0", SpriteOf("TopWall").name);
        // Board 13 balls of 0.3 wide around the camera; walls tweened down to the top, 14 rows above the baseline.
        GameScene.Near(new Vector3(-1.95f, 2.47f, 0), GameObject.Find("ContainerLeft").transform.position);
        // The walls sit at ±1.95 around x 0, which is half of 13 × 0.3.
        GameScene.Near(new Vector3(1.95f, 2.47f, 0), GameObject.Find("ContainerRight").transform.position);
        Assert.Equal(2.47f, GameObject.Find("TopWall").transform.position.y, 3);
        // The gun sits 0.4 above its base at -4.88, the same height as the character, and the bag
        // lies to the right of and slightly below the gun.
        GameScene.Near(new Vector3(0, -4.88f, 0.2f), GameObject.Find("GunBase").transform.position);
        GameScene.Near(new Vector3(0, -4.48f, 0.1f), GameScene.Gun);
        GameScene.Near(new Vector3(1.175f, -4.72f, -0.2f), GameScene.Bag);
        Assert.Equal(-4.88f, GameObject.Find("Character").transform.position.y, 3);
        Assert.Equal(-3.305f, GameObject.Find("red_fail_line").transform.position.y, 3);
        Assert.Equal("GameDisplayContainer", GameObject.Find("CounterCircle").transform.parent.name);
        Assert.NotNull(GameScene.BallAt(GameScene.Gun));
        Assert.NotNull(GameScene.BallAt(GameScene.Bag));
    }

    [Fact]
    public void from_zone_30_the_board_is_laid_out_once_the_level_bundle_is_loaded_with_its_sprites()
    {
        // Cdn gives the folder level content is read from. The zone-30 bundle holds the level, the
        // background and the container, whose sprites are listed top, left, right.
        File.WriteAllText(Path.Combine(GameScene.Cdn(ResourcesFolder), "30000-30909"), @"{
            ""level_30001"": { ""type"": ""LevelData"", ""levelId"": 30001 },
            ""background_30000"": { ""type"": ""Sprite"" },
            ""container_30000"": { ""type"": ""Sprite"", ""sprites"": [""top"", ""left"", ""right""] } }");
        GameWorld world = GameScene.Build(zone: 30);
        world.level = 30001;

        // The board reaches AIMING only after the bundle has loaded, so this wait also covers the
        // load.
        Assert.True(EngineHost.RunUntil(() => world.gameplayState == GameWorld.GameState.AIMING));
        Assert.True(BAM.Instance.IsLevelDataLoaded);
        Assert.Equal("background_30000", SpriteOf("Background").name);
        Assert.Equal("left", SpriteOf("ContainerLeft").name);
        Assert.Equal("right", SpriteOf("ContainerRight").name);
        Assert.Equal("top", SpriteOf("TopWall").name);

        // With fewer than three container sprites the walls stay bare and the board is still laid out.
        EngineHost.Reset();
        string bundle = Path.Combine(GameScene.Cdn(ResourcesFolder), "30000-30909");
        // Removing "right" leaves two container sprites.
        File.WriteAllText(bundle, File.ReadAllText(bundle).Replace(@", ""right""", ""));
        world = GameScene.Build(zone: 30);
        world.level = 30001;
        Assert.True(EngineHost.RunUntil(() => world.gameplayState == GameWorld.GameState.AIMING));
        // With too few parts no wall gets a sprite, not even the top one that is still listed, yet
        // AIMING is still reached.
        Assert.Null(SpriteOf("TopWall"));
    }

    [Fact]
    public void Grid_cells_round_trip_and_odd_rows_keep_odd_columns()
    {
        GameDisplayContainer d = GameScene.Display(GameScene.Build());

        // Row gy holds columns of its own parity: 0..12 in even rows and 1..11 in odd ones, over
        // 14 rows. Each cell's position converts back to the same cell.
        for (int gy = 0; gy < 14; gy++)
            for (int gx = gy % 2; gx < 13; gx += 2)
            {
                Assert.Equal(gy, d.getGridY(d.getYlocation(gy)));
                Assert.Equal(gx, d.getGridX(d.getXlocation(gx, gy), gy));
            }
        float left = d.containerLeftPosition();
        // 0.9 in from the left wall is column 3's spot, which row 0 lacks, so it gives 2. In row 1
        // the spots of columns 0 and 4 give 1 and 3.
        Assert.Equal(2, d.getGridX(left + 3 * 0.3f, 0));
        Assert.Equal(1, d.getGridX(left, 1));
        Assert.Equal(3, d.getGridX(left + 4 * 0.3f, 1));
        // A point just off a cell still finds it.
        Assert.Equal(2, d.getGridY(d.getYlocation(2) + 0.2f));
    }

    [Fact]
    public void SnapToGrid_places_names_stops_and_gives_the_ball_a_collider()
    {
        GameDisplayContainer d = GameScene.Display(GameScene.Build());
        // The ball starts 0.1 to the right of and 0.15 below the centre of cell (5, 3), an odd
        // column in an odd row, and is moving.
        Ball ball = GameScene.MakeBall(new Vector3(d.getXlocation(5, 3) + 0.1f, d.getYlocation(3) - 0.15f, 0), Ball.BallType.RED);
        ball.setState(Ball.BallState.MOVING);

        // One call sets the position, the grid fields, the name, the state and the collider.
        d.snapToGrid(ball);

        Assert.Equal(d.getXlocation(5, 3), ball.x, 4);
        Assert.Equal(d.getYlocation(3), ball.y, 4);
        Assert.Equal((5, 3), (ball.gridX, ball.gridY));
        Assert.Equal("Ball - 5, 3", ball.name);
        Assert.Equal(Ball.BallState.STOPPED, ball.state);
        Assert.NotNull(ball.transform.FindChild("graphic").GetComponent<CircleCollider2D>());
    }

    [Fact]
    public void The_ceiling_follows_the_game_type_and_dropTopWall_lowers_every_row()
    {
        GameDisplayContainer d = GameScene.Display(GameScene.Build());
        // The default game type puts the ceiling at 2.47, while the time-attack and battle types
        // put it at 0.
        Assert.Equal(2.47f, d.topWall, 3);
        d.setGameType(GameWorld.GameType.TIMEATTACK);
        Assert.Equal(0f, d.topWall);
        d.setGameType(GameWorld.GameType.BATTLE);
        Assert.Equal(0f, d.topWall);

        float row1 = d.getYlocation(1);
        // Dropping by BALL_Y_OFFSET lowers the grid by exactly one row: the old row 1 position is
        // now row 0.
        d.dropTopWall(d.BALL_Y_OFFSET);
        Assert.Equal(-0.525f, d.topWall, 3);
        Assert.Equal(row1, d.getYlocation(0), 4);
        Assert.Equal(0, d.getGridY(row1));
    }

    [Fact]
    public void Background_index_and_container_id_by_zone()
    {
        GameDisplayContainer d = GameScene.Display(GameScene.Build());
        // Each row is a zone, its expected background index and its expected container id. The
        // container id is looked up from the background index, so zone 31 gives 3100 and then
        // 3000.
        int[,] zones = { { 3, 3, 8 }, { 10, 10, 10 }, { 11, 1100, 1100 }, { 31, 3100, 3000 }, { 45, 4500, 4400 },
                         { 55, 5500, 5300 }, { 75, 7500, 7000 }, { 81, 8000, 8000 }, { 99, 9800, 9000 }, { 107, 10600, 10000 } };
        for (int i = 0; i < zones.GetLength(0); i++)
        {
            d.setZone(zones[i, 0]);
            Assert.Equal(zones[i, 1], d.getBackgroundIndex());
            Assert.Equal(zones[i, 2], d.getContainerId(d.getBackgroundIndex()));
        }
    }
}
