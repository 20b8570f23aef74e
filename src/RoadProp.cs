using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Adjusts a spawned prop to its anchor. Orient can add random yaw jitter and match the anchor's
/// yaw, then aligns an optional shadow. CollectBatchables gathers the static children that the road
/// builder later batches.
/// </summary>
public class RoadProp : MonoBehaviour 
{
    public float RotationThreshold;
    public bool OrientWithTrack;
    public bool FollowPitch;
	public ShadowAligner Shadow;
    [HideInInspector]public int indexInArray;
    [HideInInspector]public RoadChunk parentChunk;
    public List<GameObject> Batchables;
    Vector3 v3;

	public void Orient(Transform t, bool rotate)
    {
        if(rotate)
        {
            // FollowPitch adds the jitter on top of the spawn rotation and keeps its pitch;
            // otherwise the local rotation becomes pure yaw. Example: a RotationThreshold of 20
            // gives a yaw between -20 and 20 degrees.
            if (FollowPitch)
            {
                transform.Rotate(0, Random.Range(-1.0f, 1.0f) * RotationThreshold, 0);
            }
            else
            {
                transform.localRotation = Quaternion.Euler(0, Random.Range(-1.0f, 1.0f) * RotationThreshold, 0);
            }
        }
		if(OrientWithTrack)
        {
            v3 = transform.rotation.eulerAngles;
            // Only the yaw is copied from the anchor; the prop keeps its own pitch and roll.
            v3.y = t.rotation.eulerAngles.y;
            transform.rotation = Quaternion.Euler(v3);
        }
        if(Shadow)
        {
            Shadow.Align(t);
        }
	}

    public void CollectBatchables()
    {
        if (Batchables == null)
        {
            Batchables = new List<GameObject>();
        }
        Batchables.Clear();
        // Only direct children flagged static are collected; the list is cleared first, so
        // repeated calls do not duplicate entries.
        foreach(Transform t in transform)
        {
            if(t.gameObject.isStatic)
            {
                Batchables.Add(t.gameObject);
            }
        }
    }

}
