/*
 * Lays the road in Start: each chunk prefab is instantiated at the previous chunk's NextLink,
 * linked to its neighbours and has its spline nodes added to one path. Each chunk is then filled
 * with props and obstacles, either at random or from Descriptor, and given bonuses. AddPropToList
 * and AddObstacleToList gather the random layout, which becomes Descriptor after the last chunk.
 * EnlistForBatching gathers objects that are statically combined at the very end.
 */
using UnityEngine;
using System.Collections.Generic;
using Drakkar;

/// <summary>
/// Builds the road from its chunk prefabs, one after another at each NextLink, and fills every
/// chunk: at random, recording each anchor into Descriptor, or by replaying a given Descriptor.
/// </summary>
public class RoadBuilder : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; Car_SC reads it in its Start.
    /// </summary>
    public static RoadBuilder instance;
    public static int propCreateCounter;
    public static int multiplayerBonusType;
    public static bool multiplayerBonusNumber;
    public GameObject[] Chunks;
    public GameObject[] OuterProps, MiddleProps, InnerProps, TrackProps, ObstacleProps;
    public float OuterChance, MiddleChance, InnerChance, TrackChance, ObstacleChance;
    public Bonus_Settings BonusSettings;
    public TrackDescriptor Descriptor;
    internal DrakkarPath Path;
    internal List<RoadChunk> chunks = new List<RoadChunk>();
    internal List<GameObject> staticBatch = new List<GameObject>();
    internal int staticBatchCount;
    /// <summary>
    /// One list per PROPS_TYPE, indexed by the enum's value.
    /// </summary>
    List<PropDef>[] recordedProps = { new List<PropDef>(), new List<PropDef>(), new List<PropDef>(), new List<PropDef>() };
    List<PropDef> recordedObstacles = new List<PropDef>();

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        Path = new DrakkarPath();
        // The first chunk takes the builder's own position and rotation.
        Transform link = transform;
        RoadChunk chunk, prev = null;
        // Running indices into the descriptor arrays, carried from chunk to chunk so each chunk
        // continues where the previous one stopped.
        int middle = 0, inner = 0, track = 0, obstacles = 0;
        propCreateCounter = 0;
        foreach (GameObject prefab in Chunks)
        {
            chunk = (Instantiate(prefab, link.position, link.rotation) as GameObject).GetComponent(typeof(RoadChunk)) as RoadChunk;
            chunk.builder = this;
            chunk.Prev = prev;
            if (prev != null)
            {
                prev.Next = chunk;
            }
            chunks.Add(chunk);
            // Node lengths accumulate across chunks: with nodes at 0 and 25 on 50-long straight
            // chunks, the second chunk's nodes at 50 and 75 bring the path to a length of 75.
            Path.AddNodes(chunk.SplineNodes);
            if (Descriptor == null)
            {
                chunk.BuildProps(OuterChance, OuterProps, PROPS_TYPE.OUTER);
                chunk.BuildProps(MiddleChance, MiddleProps, PROPS_TYPE.MIDDLE);
                chunk.BuildProps(InnerChance, InnerProps, PROPS_TYPE.INNER);
                chunk.BuildProps(TrackChance, TrackProps, PROPS_TYPE.TRACK);
                chunk.BuildObstacles(ObstacleChance, ObstacleProps);
            }
            else
            {
                // Outer props take the overload that counts with propCreateCounter and gathers
                // their static children itself.
                chunk.BuildPropsFromDescriptor(Descriptor, OuterProps, PROPS_TYPE.OUTER);
                chunk.BuildPropsFromDescriptor(Descriptor, MiddleProps, PROPS_TYPE.MIDDLE, ref middle);
                chunk.BuildPropsFromDescriptor(Descriptor, InnerProps, PROPS_TYPE.INNER, ref inner);
                chunk.BuildPropsFromDescriptor(Descriptor, TrackProps, PROPS_TYPE.TRACK, ref track);
                chunk.BuildObstaclesFromDescriptor(Descriptor, ObstacleProps, ref obstacles);
            }
            // Bonuses are placed in both modes and are not part of the recording.
            chunk.BuildBonuses(BonusSettings);
            // The next chunk starts at this chunk's NextLink.
            link = chunk.NextLink;
            prev = chunk;
        }
        // A given Descriptor is kept as it is; only a random build is recorded.
        if (Descriptor == null)
        {
            Descriptor = new TrackDescriptor
            {
                OuterProps = recordedProps[(int)PROPS_TYPE.OUTER].ToArray(),
                MiddleProps = recordedProps[(int)PROPS_TYPE.MIDDLE].ToArray(),
                InnerProps = recordedProps[(int)PROPS_TYPE.INNER].ToArray(),
                TrackProps = recordedProps[(int)PROPS_TYPE.TRACK].ToArray(),
                Obstacles = recordedObstacles.ToArray()
            };
        }
        // Runs once all chunks are built, so only objects enlisted by then are combined, under the
        // builder.
        StaticBatchingUtility.Combine(staticBatch.ToArray(), gameObject);
    }

    /// <summary>
    /// Records one anchor: the prefab index, or -1 for an empty anchor, and the yaw.
    /// </summary>
    public void AddPropToList(PROPS_TYPE type, int index, float yaw)
    {
        recordedProps[(int)type].Add(Record(index, yaw));
    }

    public void AddObstacleToList(int index, float yaw)
    {
        recordedObstacles.Add(Record(index, yaw));
    }

    static PropDef Record(int index, float yaw)
    {
        // An index of -1 becomes 255 and 3 stays 3; the yaw is packed by FloatToByte over 0..360.
        return new PropDef { index = (byte)(index < 0 ? 255 : index), rot = DataTypes.FloatToByte(yaw, 0, 360) };
    }

    public void EnlistForBatching(List<GameObject> batchables)
    {
        staticBatch.AddRange(batchables);
    }
}
