using UnityEngine;

/// <summary>
/// A recorded road layout: one entry per anchor, in build order.
/// </summary>
[System.Serializable]
public class TrackDescriptor
{
    public PropDef[] OuterProps, MiddleProps, InnerProps, TrackProps, Obstacles;
}

/// <summary>
/// index 255 is an empty anchor; rot is the yaw as a byte over 0..360.
/// </summary>
[System.Serializable]
public struct PropDef
{
    public byte index, rot;
}

public enum PROPS_TYPE { OUTER, MIDDLE, INNER, TRACK }

public enum CHUNK_TYPE { STRAIGHT, CURVE }

[System.Serializable]
public class Bonus_Settings
{
    public GameObject[] Bonuses;
    public int MinBonusesPerChunk, MaxBonusesPerChunk;
}
