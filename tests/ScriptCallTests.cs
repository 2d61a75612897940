/*
 * Checks the static helpers on global against a running game. The lookups under test cover
 * prefabs, images, sounds and materials, with caching and an error fallback. Random and math
 * helpers are held to ranges over many draws, and geometry and navigation queries give known
 * numbers. Debug markers are made and recoloured, sounds play from clips and lists, and delayed
 * invocation and maze coordinate conversion are tested too. Most tests first reach the game scene
 * through Play.Game, so the bot, the player, the camera and the maze exist; the random test needs
 * no scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class ScriptCallTests
{
    [Fact]
    public void ResourcesLoadCacheAndFallBack()
    {
        Game();
        // GetPrefab caches each result under its path in Data.PrefabBuffer, so later lookups
        // return the same object.
        var tall = global.GetPrefab("Entity/Tall");
        Assert.Equal("Tall", tall.name);
        Assert.Same(tall, Data.PrefabBuffer["Entity/Tall"]);
        // A missing path returns the cached error prefab, but the miss itself is not stored under
        // its own key.
        Assert.Same(Data.PrefabBuffer["error"], global.GetPrefab("missing"));
        Assert.False(Data.PrefabBuffer.ContainsKey("missing"));
        // The Raw variants fall back to the same error assets.
        Assert.Same(Data.PrefabBuffer["error"], global.GetPrefabRaw("missing"));
        Assert.Equal("error", global.GetImage("missing").name);
        Assert.Equal("error", global.GetImageRaw("missing").name);
        Assert.Equal("Finish", global.GetSound("Finish").name);
        // Sounds are cached in SoundManager.SoundsBuffer with a volume of 1.
        Assert.Equal(1, SoundManager.SoundsBuffer["Finish"].volume);
        Assert.Equal("error", global.GetSound("missing").name);
        Assert.Equal("error", global.GetSoundRaw("missing").name);
        Assert.Same(global.GetMaterial("particle2"), Data.MaterialBuffer["particle2"]);
        // Materials have no error fallback, so a missing name gives null.
        Assert.Null(global.GetMaterial("missing"));
        Assert.Null(global.GetMaterialRaw("missing"));
    }

    [Fact]
    public void RandomAndMathStayInRange()
    {
        var draws = Enumerable.Range(0, 20000).ToList();
        // Over 20000 draws, B is a fair coin at about 10000 true. B(30), Chance(30) and
        // Chance(30f) land near 6000, which is 30 percent, within plus or minus 5 points.
        Assert.InRange(draws.Count(_ => global.B()), 9000, 11000);
        Assert.InRange(draws.Count(_ => global.B(30)), 5000, 7000);
        Assert.InRange(draws.Count(_ => global.Chance(30)), 5000, 7000);
        Assert.InRange(draws.Count(_ => global.Chance(30f)), 5000, 7000);
        // R has an exclusive upper bound: R(3) gives 0 to 2 and R(-2, 3) gives -2 to 2.
        Assert.All(draws, _ => Assert.InRange(global.R(), 0, 0.99f));
        Assert.All(draws, _ => Assert.InRange(global.R(3), 0, 2));
        Assert.All(draws, _ => Assert.InRange(global.R(-2, 3), -2, 2));
        // Rq(2) reaches every integer from -2 to 2, so its bound is symmetric and inclusive,
        // unlike R.
        Assert.Equal(new[] { -2, -1, 0, 1, 2 }, draws.Select(_ => global.Rq(2)).Distinct().OrderBy(v => v));
        // R100 stays at least 1e-5 and below 1, and R100p stays within about plus or minus 0.99.
        Assert.All(draws, _ => Assert.InRange(global.R100(), 1e-5f, 0.99f));
        Assert.All(draws, _ => Assert.InRange(global.R100p(), -0.991f, 0.991f));
        // Precision(p) gives an offset within plus or minus p, and Saturate clamps to 0 to 1, so
        // -3 gives 0 and 7 gives 1.
        Assert.All(draws, _ => Assert.InRange(global.Precision(0.05f), -0.05f, 0.05f));
        Assert.Equal(new[] { 0f, 0.5f, 1f }, new[] { global.Saturate(-3), global.Saturate(0.5f), global.Saturate(7) });
    }

    [Fact]
    public void SceneHelpersGiveTheirResults()
    {
        Game();
        var quad = global.CreateQuadMesh();
        Assert.Equal(4, quad.vertices.Length);
        // The two triangles over the four corners share the edge from vertex 2 to vertex 1.
        Assert.Equal(new[] { 0, 2, 1, 2, 3, 1 }, quad.triangles);
        var bot = One<Bot>();
        Assert.Equal(new Vector3(0, 1.1f, 0), global.isLookAtEntity(bot.gameObject));
        var c = global.ColorDeselect(new Color(0.5f, 0.5f, 0.5f, 1));
        // ColorDeselect turns 0.5 grey into 0.55 red with alpha 0.9, and the 4 is the precision in
        // decimal places.
        Assert.Equal(0.55f, c.r, 4);
        Assert.Equal(0.9f, c.a, 4);
        bot.nav.SetDestination(bot.transform.position + new Vector3(3, 0, 4));
        // An offset of 3 by 4 on open ground gives a path of length 5, the 3-4-5 triangle, and
        // with the path reset the length is 0.
        Assert.Equal(5, global.MavMeshPathLength(bot.nav), 3);
        bot.nav.ResetPath();
        Assert.Equal(0, global.MavMeshPathLength(bot.nav));
        // The ground below (0, 0, -2) is level, which gives an angle of 0, while far outside the
        // level at (500, 0, 500) the result is -1.
        Assert.Equal(0, global.AngelUpNormalUnderGo(new Vector3(0, 0, -2)));
        Assert.Equal(-1, global.AngelUpNormalUnderGo(new Vector3(500, 0, 500)));
        // RayScreen is true from the starting view and false once the camera is turned and lifted
        // 100 units.
        Assert.True(global.RayScreen());
        Do("look 0 20 1");
        PlayerCamera.instance.transform.position = new Vector3(0, 100, 0);
        Assert.False(global.RayScreen());
        var a = new GameObject("a").transform;
        // Facing away from (0, 0, -5) from the origin means facing +z.
        global.LookAway(a, new Vector3(0, 0, -5));
        Assert.Equal(Vector3.forward, a.forward);
        // The Transform overload is only checked for running without exceptions.
        global.LookAway(a, new GameObject("b").transform);
        global.SetLayer(bot.gameObject, 4);
        // SetLayer reaches inactive children as well, since the check includes them.
        Assert.All(bot.GetComponentsInChildren<Transform>(true), t => Assert.Equal(4, t.gameObject.layer));
        NoExceptions();
    }

    [Fact]
    public void DebugMarkersAreMadeAndRecoloured()
    {
        Game();
        // A fresh Grid3D parent holds only the grid markers, so childCount counts just them.
        global.Grid3D = new GameObject("Grid3D");
        var at = new Vector3(0, 30, 0);
        global.DebugGrid3D(at);
        // 9261 is 21 cubed, a 21 by 21 by 21 lattice of markers.
        Assert.Equal(9261, global.Grid3D.transform.childCount);
        var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
        box.transform.position = at;
        global.DebugOverlapBoxRecolor(box.GetComponent<BoxCollider>());
        // Grouping by material name counts the recoloured markers against the plain ones.
        var colours = global.Grid3Dgo.Cast<GameObject>().GroupBy(g => g.GetComponent<Renderer>().material.name).ToDictionary(g => g.Key, g => g.Count());
        // The unit box reaches the spheres within 0.5 on each axis.
        Assert.Equal(27, colours["BlueprintRed"]);
        // Every marker outside the box keeps the Blueprint material.
        Assert.Equal(9261 - 27, colours["Blueprint"]);
        global.DebugOverlapBox(box.GetComponent<BoxCollider>());
        // The overlap check logs what it touches, and a grid sphere's name appears in the log.
        Assert.Contains("Sphere", Log);
        global.DebugSphere(at, 0.3f, 0.5f);
        global.DebugSphere(box.transform);
        global.DebugCube(box.transform);
        var marker = Object.FindObjectsOfType<Transform>().Last(t => t.name == "Sphere" && !t.parent);
        Do("wait 0.1");
        // After 0.1 s, the root-level marker has lost its collider.
        Assert.Null(marker.GetComponent<Collider>());
        Do("wait 0.5");
        Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => (t.name == "Sphere" || t.name == "Cube") && !t.parent) - 1);
        NoExceptions();
    }

    [Fact]
    public void SoundsPlayFromClipsAndLists()
    {
        Game();
        var clip = global.GetSound("Entity/Sounds/TallStun");
        // PlaySound places a source at the point with the given volume and removes it once the
        // clip ends, between 1.9 and 2.1 s here.
        var source = SoundManager.PlaySound(clip, new Vector3(1, 2, 3), 0.4f);
        Assert.True(source.isPlaying);
        Assert.Equal(new Vector3(1, 2, 3), source.transform.position);
        Assert.Equal(0.4f, source.volume);
        Do("wait 1.9");
        Assert.True(source);
        Do("wait 0.2");
        Assert.False(source);
        // The group has one pick-up clip, an empty hit list and a null destroy list, and playing
        // from a list reports success only when a clip was played.
        var group = new SoundsGroup(new List<AudioClip> { clip }, new List<AudioClip>(), null);
        Assert.True(SoundManager.PlaySound(group.pickUp, Vector3.zero));
        Assert.False(SoundManager.PlaySound(group.hit, Vector3.zero));
        Assert.False(SoundManager.PlaySound(group.destroy, Vector3.zero));
        var steps = Player.instance.as_footsteps;
        // ChangeSound swaps the clip and volume on an existing source and leaves it playing.
        SoundManager.ChangeSound(steps, new SoundInfo(clip, 0.7f));
        Assert.Same(clip, steps.clip);
        Assert.Equal(0.7f, steps.volume);
        Assert.True(steps.isPlaying);
    }

    [Fact]
    public void InvokeRunsAfterTheDelay()
    {
        Game();
        bool ran = false;
        Player.instance.Invoke(() => ran = true, 0.5f);
        // A 0.5 s delay has not fired at 0.46 s and has fired by 0.52 s.
        Do("wait 0.46");
        Assert.False(ran);
        Do("wait 0.06");
        Assert.True(ran);
    }

    [Fact]
    public void MazeCellsAndDestinations()
    {
        Game();
        var maze = Maze.instance;
        // Converting a cell to world space and back is exact for every cell of the 51 by 51 grid.
        for (int x = 0; x < 51; x++)
            for (int y = 0; y < 51; y++)
                Assert.Equal((x, y), maze.Vector3ToMaze(maze.MazeToVector3(x, y)));
        for (int i = 0; i < 2000; i++)
        {
            var cell = maze.MazeToVector3(global.R(51), global.R(51));
            var target = maze.GetDestination(cell);
            // Some cells have no destination; when one exists, it is an open cell inside the
            // border.
            if (target == null) continue;
            var (x, y) = maze.Vector3ToMaze(target.Value);
            Assert.InRange(x, 1, 49);
            Assert.InRange(y, 1, 49);
            Assert.True(maze.maze[x, y]);
        }
    }
}
