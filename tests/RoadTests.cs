/*
 * Checks how the road is built: a random build that records each anchor's choice in the builder's
 * Descriptor, a replay from a given descriptor, bonus placement, clearing, visibility, prop yaw
 * and path queries. Layout turns what stands on every anchor into a string of prefab name and yaw
 * byte, so two builds can be compared directly. The assembly attribute stops tests from running in
 * parallel, since they set static state such as Player.SaveGame, Player.Multiplayer and
 * RoadBuilder's multiplayer fields.
 */
using System.Linq;
using UnityEngine;
using Drakkar;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RoadTests
{
    // What stands on every anchor of the built road, in build order: prefab and yaw as a byte.
    static string Layout(Scene s) => string.Join(";", s.Builder.chunks.SelectMany(c =>
        Anchors(c).SelectMany(a => a).Select(a =>
        {
            // Items are matched to an anchor by position alone, so with two on one anchor the
            // first one found is listed.
            GameObject p = c.PropsList.Concat(c.ObstaclesList).FirstOrDefault(g => Vector3.Distance(g.transform.position, a.position) < 0.01f);
            // Bytes 0 and 255 are both a yaw of 0.
            return p == null ? "-" : p.name + DataTypes.FloatToByte(p.transform.rotation.eulerAngles.y, 0, 360) % 255;
        })));

    /// <summary>
    /// The groups come in the same order as the descriptor arrays and the builder's prefab lists:
    /// outer, middle, inner, track, obstacles.
    /// </summary>
    static Transform[][] Anchors(RoadChunk c) => new[] { c.OuterProps, c.MiddleProps, c.InnerProps, c.TrackProps, c.Obstacles };

    /// <summary>
    /// Smallest angle between two yaws, from 0 to 180: a = 350 and b = 10 give |880 % 360 - 180| =
    /// |160 - 180| = 20.
    /// </summary>
    static float Turn(float a, float b) => System.Math.Abs((a - b + 540) % 360 - 180);

    /// <summary>
    /// A descriptor group of n anchors, all marked empty by index 255.
    /// </summary>
    static PropDef[] Empty(int n) => Enumerable.Repeat(new PropDef { index = 255 }, n).ToArray();

    /// <summary>
    /// One step builds four chunks, each linked both ways to its neighbour and starting at the
    /// previous NextLink, on an 8-node path. The descriptor holds 16, 16, 16, 8 and 4 entries, and
    /// walking them with one counter per group, in Layout's order, must give the same string as the
    /// built road.
    /// </summary>
    [Fact]
    public void RandomBuildLinksChunksAlongThePathAndRecordsEveryAnchor()
    {
        Scene s = Scene.Load();
        s.Run(1);
        RoadBuilder b = s.Builder;
        TrackDescriptor d = b.Descriptor;
        Assert.Equal(4, b.chunks.Count);
        for (int i = 1; i < 4; i++)
        {
            Assert.Same(b.chunks[i - 1], b.chunks[i].Prev);
            Assert.Same(b.chunks[i], b.chunks[i - 1].Next);
            Assert.Same(b, b.chunks[i].builder);
            Assert.Equal(b.chunks[i - 1].NextLink.position, b.chunks[i].transform.position);
        }
        Assert.Equal(8, b.Path.Nodes.Count);
        Assert.Equal(new[] { 16, 16, 16, 8, 4 }, new[] { d.OuterProps, d.MiddleProps, d.InnerProps, d.TrackProps, d.Obstacles }.Select(a => a.Length));
        int[] at = new int[5];
        PropDef[][] defs = { d.OuterProps, d.MiddleProps, d.InnerProps, d.TrackProps, d.Obstacles };
        GameObject[][] prefabs = { b.OuterProps, b.MiddleProps, b.InnerProps, b.TrackProps, b.ObstacleProps };
        string recorded = string.Join(";", b.chunks.SelectMany(c => Anchors(c).SelectMany((anchors, i) => anchors.Select(a =>
        {
            PropDef p = defs[i][at[i]++];
            // The recorded rot goes through mod 255 just as Layout does, so 0 and 255 read alike.
            return p.index == 255 ? "-" : prefabs[i][p.index].name + "(Clone)" + p.rot % 255;
        }))));
        Assert.Equal(recorded, Layout(s));
    }

    /// <summary>
    /// A replay of the first scene's descriptor must build the same layout. Every batchable of
    /// every prop then ends up in staticBatch, and all of them share one combined mesh.
    /// </summary>
    [Fact]
    public void ReplayBuildsTheRecordedLayoutAndBatchesItsStaticChildren()
    {
        Scene first = Scene.Load();
        first.Run(1);
        Scene replay = Scene.Load(first.Builder.Descriptor);
        replay.Run(1);
        Assert.Equal(Layout(first), Layout(replay));
        RoadBuilder b = replay.Builder;
        int statics = b.chunks.Sum(c => c.PropsList.Sum(p => p.GetComponent<RoadProp>().Batchables.Count));
        Assert.Equal(statics, b.staticBatch.Count);
        Assert.Single(b.staticBatch.Select(g => g.GetComponent<MeshFilter>().sharedMesh).Distinct());
    }

    [Fact]
    public void ReplayCountersSkipEmptyAnchorsAndBatchingStaysUnder64000Vertices()
    {
        Scene s = Scene.Load(new TrackDescriptor { OuterProps = Empty(16), MiddleProps = Empty(16), InnerProps = Empty(16), TrackProps = Empty(8), Obstacles = Empty(4) });
        // The house has a 1200-vertex child, then an 800-vertex one.
        s.Builder.Descriptor.OuterProps[5] = new PropDef { index = 2, rot = 0 };
        // Starting at 62900, the 800-vertex child fits (63700) but the 1200 one would reach 64100,
        // so only HousePart800 is batched.
        s.Builder.staticBatchCount = 62900;
        s.Run(1);
        RoadChunk second = s.Builder.chunks[1];
        // Outer slot 5 lands on anchor 1 of the second chunk, so each chunk takes four outer slots
        // in turn.
        Assert.Equal(new[] { 0, 1, 0, 0 }, s.Builder.chunks.Select(c => c.PropsList.Count));
        Assert.Equal(second.OuterProps[1].position, second.PropsList[0].transform.position);
        Assert.Equal(new[] { "HousePart800" }, s.Builder.staticBatch.Select(g => g.name));
        Assert.Equal(63700, s.Builder.staticBatchCount);
        Assert.Equal(16, RoadBuilder.propCreateCounter);
    }

    /// <summary>
    /// In a normal build each chunk gets one or two bonuses, and the anchor under each one is
    /// switched off.
    /// </summary>
    [Fact]
    public void BonusesFillFreeAnchorsOrTakeFixedPlacesInMultiplayer()
    {
        Scene s = Scene.Load();
        s.Run(1);
        foreach (RoadChunk c in s.Builder.chunks)
        {
            Assert.InRange(c.BonusList.Count, 1, 2);
            Assert.All(c.BonusList, g => Assert.False(c.Bonuses.First(a => a.position.Equals(g.transform.position)).gameObject.activeSelf));
        }

        // A full chunk stops placing.
        s = Scene.Load();
        // Asking for 5 per chunk still gives 3.
        s.Builder.BonusSettings.MinBonusesPerChunk = s.Builder.BonusSettings.MaxBonusesPerChunk = 5;
        s.Run(1);
        Assert.All(s.Builder.chunks, c => Assert.Equal(3, c.BonusList.Count));

        s = Scene.Load();
        // In multiplayer with type 0 and multiplayerBonusNumber false, chunks alternate between 2
        // and 3 bonuses, named Shield and SpeedUp in turn. The third bonus of the second chunk
        // sits on its Bonuses[1].
        Player.Multiplayer = true;
        RoadBuilder.multiplayerBonusType = 0;
        RoadBuilder.multiplayerBonusNumber = false;
        s.Run(1);
        Assert.Equal(new[] { 2, 3, 2, 3 }, s.Builder.chunks.Select(c => c.BonusList.Count));
        string[] names = s.Builder.chunks.SelectMany(c => c.BonusList).Select(g => g.name).ToArray();
        Assert.All(names.Select((n, i) => (n, i)), x => Assert.Equal(x.i % 2 == 0 ? "Shield(Clone)" : "SpeedUp(Clone)", x.n));
        Assert.Equal(s.Builder.chunks[1].Bonuses[1].position, s.Builder.chunks[1].BonusList[2].transform.position);
    }

    /// <summary>
    /// Clearing destroys the built items, which then test false, and empties the lists, while
    /// ClearBonuses switches the anchors back on. CleanUp also drops SplineNodes, after which
    /// BuildProps throws NullReferenceException.
    /// </summary>
    [Fact]
    public void ClearingRemovesWhatWasBuiltAndFreesTheBonusAnchors()
    {
        Scene s = Scene.Load();
        s.Run(1);
        RoadChunk c = s.Builder.chunks[0];
        GameObject[] props = c.PropsList.Concat(c.ObstaclesList).Concat(c.BonusList).ToArray();
        c.ClearProps();
        c.ClearObstacles();
        c.ClearBonuses();
        Assert.All(props, g => Assert.False(g));
        Assert.Empty(c.PropsList.Concat(c.ObstaclesList).Concat(c.BonusList));
        Assert.All(c.Bonuses, a => Assert.True(a.gameObject.activeSelf));
        c = s.Builder.chunks[1];
        c.CleanUp();
        Assert.Empty(c.PropsList);
        Assert.Null(c.SplineNodes);
        Assert.Throws<System.NullReferenceException>(() => c.BuildProps(1, s.Builder.OuterProps, PROPS_TYPE.OUTER));
    }

    /// <summary>
    /// With the Curve prefab's Renderer removed, after two steps every prop is inactive, the first
    /// chunk's items are shown and the third and fourth chunks' items are hidden. OnBecameInvisible
    /// hides the first chunk's items, and OnBecameVisible leaves the third chunk's items hidden.
    /// </summary>
    [Fact]
    public void ChunksHidePropsAndShowItemsOnlyWhileSeen()
    {
        Scene s = Scene.Load();
        Object.DestroyImmediate(s.Prefabs["Curve"].GetComponent<Renderer>());
        s.Run(2);
        RoadChunk near = s.Builder.chunks[0], curve = s.Builder.chunks[2], far = s.Builder.chunks[3];
        Assert.All(s.Builder.chunks.SelectMany(c => c.PropsList), g => Assert.False(g.activeSelf));
        Assert.All(near.Items, g => Assert.True(g.activeSelf));
        Assert.All(far.Items.Concat(curve.Items), g => Assert.False(g.activeSelf));
        near.gameObject.SendMessage("OnBecameInvisible");
        curve.gameObject.SendMessage("OnBecameVisible");
        Assert.All(near.Items.Concat(curve.Items), g => Assert.False(g.activeSelf));
    }

    /// <summary>
    /// OuterChance 1 puts a prop on every outer anchor. Houses keep the anchor's yaw, trees turn at
    /// most 30 degrees and other props may take any yaw, while a shadow keeps a local yaw of 0.
    /// </summary>
    [Fact]
    public void PropsTurnWithinTheirThresholdOrWithTheTrack()
    {
        Scene s = Scene.Load();
        s.Builder.OuterChance = 1;
        s.Run(1);
        foreach (RoadChunk c in s.Builder.chunks)
        {
            foreach (Transform a in c.OuterProps)
            {
                GameObject g = c.PropsList.First(p => Vector3.Distance(p.transform.position, a.position) < 0.01f);
                float yaw = Turn(g.transform.rotation.eulerAngles.y, a.rotation.eulerAngles.y);
                Assert.InRange(yaw, 0, g.name == "House(Clone)" ? 0.01f : g.name == "Tree(Clone)" ? 30 : 180);
                ShadowAligner shadow = g.GetComponent<RoadProp>().Shadow;
                if (shadow)
                {
                    Assert.Equal(0, Turn(shadow.transform.localRotation.eulerAngles.y, 0), 2);
                }
            }
        }
        RoadProp house = s.Prefabs["House"].GetComponent<RoadProp>();
        GameObject deep = new GameObject("Deep");
        deep.isStatic = true;
        deep.transform.parent = house.Batchables[0].transform;
        // A static grandchild under the first part is left out, and the two parts stay in order,
        // 1200 before 800.
        house.CollectBatchables();
        Assert.Equal(new[] { "HousePart1200", "HousePart800" }, house.Batchables.Select(g => g.name));
    }

    /// <summary>
    /// The point (3, 1, 30) snaps to (0, 0, 30) past node 1, at 30 / Length along the path. The
    /// first node faces forward and the last is turned 10 degrees.
    /// </summary>
    [Fact]
    public void PathPutsAPointOnItsNearestPointAndMeasuresItByLength()
    {
        Scene s = Scene.Load();
        s.Run(1);
        DrakkarPath path = s.Builder.Path;
        PathPosition pos = new PathPosition();
        Vector3 p = new Vector3(3, 1, 30);
        path.GetPositionOnPath(ref pos, ref p);
        Assert.Equal(new Vector3(0, 0, 30), p);
        Assert.Equal(1, pos.lastNode);
        Assert.Equal(30 / path.Length, path.NormalizedPosition(pos), 4);
        Assert.Equal(Vector3.forward, path.Nodes[0].forward);
        Assert.Equal(10, Mathf.Atan2(path.Nodes[7].forward.x, path.Nodes[7].forward.z) * Mathf.Rad2Deg, 2);
    }
}
