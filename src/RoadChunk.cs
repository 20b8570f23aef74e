/*
 * Represents one road segment with anchor transforms for props, obstacles and bonuses. Each tier
 * is filled either at random or by replaying a TrackDescriptor. The random builders report every
 * anchor to the RoadBuilder, as a prefab index and yaw or as -1 for an empty slot. The descriptor
 * builders read index and rotation pairs through a counter that keeps advancing across calls, so
 * anchors must be visited in the same order as when the descriptor was recorded. Clear methods
 * destroy what was spawned, and visibility callbacks switch the Items on and off.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoadChunk : MonoBehaviour
{
    public CHUNK_TYPE Type;
    public float ChunkLength = 50;
    [Range(-90, 90)]public float CurveValue;
    public Transform NextLink;
    public Transform[] OuterProps;
    public Transform[] MiddleProps;
    public Transform[] InnerProps;
    public Transform[] TrackProps;
    public Transform[] Obstacles;
    public Transform[] Bonuses;
    public Transform[] SplineNodes;
    public GameObject[] Items;
    public List<GameObject> staticProps = new List<GameObject>();
    [HideInInspector]public List<GameObject> PropsList;
    [HideInInspector]public List<GameObject> ObstaclesList;
    [HideInInspector]public List<GameObject> BonusList;
    /// <summary>
    /// Found lazily by tag in the random builders; the descriptor builders and BuildBonuses in
    /// multiplayer assume it is already set.
    /// </summary>
    internal RoadBuilder builder;
    internal RoadChunk Prev,Next;
    private GameObject go;
    /// <summary>
    /// Cached in Awake; the visibility callbacks do nothing when the chunk has no renderer.
    /// </summary>
    private bool hasRenderer=false;

    private void Awake()
    {
        hasRenderer = renderer != null;
    }

    /// <summary>
    /// Destroys every spawned prop immediately, then empties the list, so it can be rebuilt at
    /// once.
    /// </summary>
    public void ClearProps()
    {
        foreach(GameObject g in PropsList)
        {
            DestroyImmediate(g);
        }
        PropsList.Clear();
    }
    public void ClearObstacles()
    { 
        foreach (GameObject g in ObstaclesList)
        {
            DestroyImmediate(g);
        }
        ObstaclesList.Clear();
    }
    /// <summary>
    /// Besides destroying the bonuses, reactivates every bonus anchor, because BuildBonuses
    /// deactivates each anchor it uses to mark it taken.
    /// </summary>
    public void ClearBonuses()
    {
        foreach (GameObject g in BonusList)
        {
            DestroyImmediate(g);
        }
        BonusList.Clear();
        foreach (Transform t in Bonuses)
        {
            t.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Forgets the props without destroying them and drops the anchor arrays; the build methods
    /// iterate these arrays, so they must not be run on this chunk afterwards.
    /// </summary>
    public void CleanUp()
    {
        PropsList.Clear();

        OuterProps = null;
        MiddleProps = null;
        InnerProps = null;
        TrackProps = null;
        SplineNodes = null;
    }

    /// <summary>
    /// Visits each anchor of the chosen tier and fills it with chance perc. A perc of 1 fills every
    /// anchor, since Random.value never exceeds 1.
    /// </summary>
    public void BuildProps(float perc, GameObject[] props,PROPS_TYPE type)
    {
        
        if(builder == null)
        {
            // Requires an object tagged RoadBuilder in the scene with a RoadBuilder component.
            builder = GameObject.FindGameObjectWithTag("RoadBuilder").GetComponent(typeof(RoadBuilder)) as RoadBuilder;
        }
        // A null or empty prefab array returns before anything is reported, so the builder gets no
        // entries for this tier.
        if(props == null)
        {
            return;
        }
        if(props.Length == 0)
        {
            return;
        }
        Transform[] local;
        switch (type) 
        { 
            case PROPS_TYPE.OUTER:{local = this.OuterProps;break;}
            case PROPS_TYPE.MIDDLE:{local = this.MiddleProps;break;}
            case PROPS_TYPE.INNER:{local = this.InnerProps;break;}
            // TRACK and any other tier value use the track anchors.
            default:{local = this.TrackProps;break;}
        }
        foreach (Transform t in local)
        {
            if (Random.value <= perc)
            {
                // The integer overload excludes the upper bound, so i runs from 0 to props.Length
                // - 1.
                int i = Random.Range(0, props.Length);
                go = Instantiate(props[i],t.position,t.rotation) as GameObject;
                // Parented to the chunk itself; Orient with rotate true adds a random yaw jitter
                // before the yaw is recorded.
                go.transform.parent = this.transform;
                (go.GetComponent(typeof(RoadProp)) as RoadProp).Orient(t, true);
                (go.GetComponent(typeof(RoadProp)) as RoadProp).parentChunk = this;
                (go.GetComponent(typeof(RoadProp)) as RoadProp).indexInArray = i;
                // The world yaw recorded here already includes the jitter and any track alignment,
                // so a replay reproduces the final orientation.
                builder.AddPropToList(type, i, go.transform.rotation.eulerAngles.y);
                PropsList.Add(go);
            }
            else
            {
                // Empty anchors are still reported, which keeps exactly one builder entry per
                // anchor in anchor order.
                builder.AddPropToList(type, -1, 0);
            }
        }
    }
    /// <summary>
    /// Replays one tier from the descriptor. counter is shared by reference across chunks and moves
    /// forward once per anchor, whether or not that anchor gets a prop.
    /// </summary>
    public void BuildPropsFromDescriptor(TrackDescriptor desc, GameObject[] props,PROPS_TYPE type,ref int counter)
    {
        Transform[] local;
        PropDef[] pDef;
        switch (type)
        { 
            case PROPS_TYPE.OUTER:
                {
                    pDef = desc.OuterProps;
                    local = this.OuterProps;
                    break;
                }
            case PROPS_TYPE.MIDDLE:
                {
                    pDef = desc.MiddleProps;
                    local = this.MiddleProps;
                    break;
                }
            case PROPS_TYPE.INNER:
                {
                    pDef = desc.InnerProps;
                    local = this.InnerProps;
                    break;
                }
            default:
                {
                    pDef = desc.TrackProps;
                    local = this.TrackProps;
                    break;
                }
        }
        NextLink.localScale = Vector3.one; //perche l'NextLink deve essere null' altrimenti scalato invalidava il rot dei props!
        foreach (Transform t in local)
        {
            // An index of 255 or more leaves the anchor empty; any smaller value selects a prefab
            // from props.
            if (pDef[counter].index < 255)
            {
                // The stored byte is mapped back to a yaw between 0 and 360 degrees; Orient with
                // rotate false adds no jitter.
                go = Instantiate
                (
                    props[pDef[counter].index], 
                    t.position, 
                    Quaternion.Euler(0, Drakkar.DataTypes.ByteToFloat(pDef[counter].rot, 0, 360), 0)
                ) as GameObject;
                // Replayed props hang under NextLink rather than the chunk.
                go.transform.parent = NextLink;
                (go.GetComponent(typeof(RoadProp)) as RoadProp).Orient(t, false);
                (go.GetComponent(typeof(RoadProp)) as RoadProp).parentChunk = this;
                (go.GetComponent(typeof(RoadProp)) as RoadProp).indexInArray = pDef[counter].index; 
                PropsList.Add(go);
                // The static children collected on the prop are handed to the builder for
                // batching.
                builder.EnlistForBatching((go.GetComponent(typeof(RoadProp)) as RoadProp).Batchables);
            }
            counter++;
        }
    }
    /// <summary>
    /// Same replay as the ref overload, but the position in the descriptor is the static
    /// RoadBuilder.propCreateCounter. Static children are also gathered straight into the builder's
    /// static batch instead of through EnlistForBatching.
    /// </summary>
    public void BuildPropsFromDescriptor(TrackDescriptor desc, GameObject[] props, PROPS_TYPE type)
    {
        Transform[] local;
        PropDef[] pDef;
        switch (type)
        {
            case PROPS_TYPE.OUTER:
                {
                    pDef = desc.OuterProps;
                    local = this.OuterProps;
                    break;
                }
            case PROPS_TYPE.MIDDLE:
                {
                    pDef = desc.MiddleProps;
                    local = this.MiddleProps;
                    break;
                }
            case PROPS_TYPE.INNER:
                {
                    pDef = desc.InnerProps;
                    local = this.InnerProps;
                    break;
                }
            default:
                {
                    pDef = desc.TrackProps;
                    local = this.TrackProps;
                    break;
                }
        }
        int vertexCount;
        MeshFilter m;
        foreach (Transform t in local)
        {

            if (pDef[RoadBuilder.propCreateCounter].index < 255)
            {
                go = Instantiate
                (
                    props[pDef[RoadBuilder.propCreateCounter].index],
                    t.position,
                    Quaternion.Euler(0, Drakkar.DataTypes.ByteToFloat(pDef[RoadBuilder.propCreateCounter].rot, 0, 360), 0)
                ) as GameObject;
                go.transform.parent = NextLink;
                (go.GetComponent(typeof(RoadProp)) as RoadProp).Orient(t, false);
                (go.GetComponent(typeof(RoadProp)) as RoadProp).parentChunk = this;
                (go.GetComponent(typeof(RoadProp)) as RoadProp).indexInArray = pDef[RoadBuilder.propCreateCounter].index;
                PropsList.Add(go);
                
                // Only direct children of the prop are inspected; deeper descendants are not
                // considered.
                foreach (Transform tt in go.transform)
                {
                    if (tt.gameObject.isStatic)
                    {
                        m = tt.GetComponent(typeof(MeshFilter)) as MeshFilter;
                        if (m != null)
                        {
                            if (m.sharedMesh != null)
                            {
                                vertexCount = m.sharedMesh.vertexCount;
                                // Keeps the batch total under 64000 vertices. Example: with 63500
                                // collected, a 600-vertex mesh is skipped, but a later 400-vertex
                                // mesh still fits.
                                if (builder.staticBatchCount + vertexCount < 64000)
                                {
                                    builder.staticBatchCount += vertexCount;
                                    builder.staticBatch.Add(tt.gameObject);
                                }
                            }
                            else
                            {
                                // Reached when a static child has a MeshFilter but no shared mesh;
                                // that child is left out of the batch.
                                Drakkar.DDebug.Log("non ha filter: " + tt.gameObject.name + " in: " + go.name);
                            }
                        }
                    }
                }
            }
            // Advanced for every anchor, empty or not, so the next tier or chunk continues at the
            // right descriptor entry.
            RoadBuilder.propCreateCounter++;
        }
    }

    /// <summary>
    /// Random obstacle placement, following the same rules as BuildProps. It does not set
    /// parentChunk or indexInArray on the spawned objects.
    /// </summary>
    public void BuildObstacles(float perc, GameObject[] props)
    {
        if(builder == null)
        {
            builder = GameObject.FindGameObjectWithTag("RoadBuilder").GetComponent(typeof(RoadBuilder)) as RoadBuilder;
        }
        if(props == null)
        {
            return;
        }
        if(props.Length == 0)
        {
            return;
        }
        Transform[] local= this.Obstacles;
        foreach (Transform t in local)
        {
            if (Random.value <= perc)
            {
                int i = Random.Range(0, props.Length);
                go = Instantiate(props[i],t.position,t.rotation) as GameObject;
                go.transform.parent = this.transform;
                (go.GetComponent(typeof(RoadProp)) as RoadProp).Orient(t, true);
                // Each obstacle anchor produces one entry, either the prefab index and yaw or -1
                // and 0 below.
                builder.AddObstacleToList(i, go.transform.rotation.eulerAngles.y);
                ObstaclesList.Add(go);
            }
            else
            {
                builder.AddObstacleToList(-1, 0);
            }
        }
    }
    /// <summary>
    /// Replays obstacles with the same counter rule as the prop replay; an index of 255 or more
    /// leaves the anchor empty.
    /// </summary>
    public void BuildObstaclesFromDescriptor(TrackDescriptor desc, GameObject[] props, ref int counter)
    {
        Transform[] local = this.Obstacles;
        PropDef[] pDef = desc.Obstacles;
        foreach (Transform t in local)
        {
            if (pDef[counter].index < 255)
            {
                go = Instantiate
                (
                    props[pDef[counter].index], 
                    t.position, 
                    Quaternion.Euler(0, Drakkar.DataTypes.ByteToFloat(pDef[counter].rot, 0, 360), 0)
                ) as GameObject;
                go.transform.parent = this.transform;
                (go.GetComponent(typeof(RoadObstacle)) as RoadObstacle).Orient(t, false);
                ObstaclesList.Add(go);
                builder.EnlistForBatching((go.GetComponent(typeof(RoadObstacle)) as RoadObstacle).Batchables);
            }
            counter++;
        }
    }

    
    /// <summary>
    /// Places bonus pickups on free anchors. It does nothing when there are no anchors, no bonus
    /// prefabs, or MinBonusesPerChunk is 0.
    /// </summary>
    public void BuildBonuses(Bonus_Settings bSet)
    {
        int i, j, k, r, old = -1;
        if (Bonuses.Length == 0)
        {
            return;
        }
        if (bSet.Bonuses.Length == 0)
        {
            return;
        }
        if (bSet.MinBonusesPerChunk == 0)
        {
            return;
        }
            
        if(builder==null)
        {
            builder = GameObject.FindGameObjectWithTag("RoadBuilder").GetComponent(typeof(RoadBuilder)) as RoadBuilder;
        }
        if (!Player.Multiplayer)
        {
            //numero di bonus
            int bonusNum = Random.Range(bSet.MinBonusesPerChunk, bSet.MaxBonusesPerChunk + 1);
            // The count runs from Min up to Max, inclusive.
            for (i = 0; i < bonusNum; i++)
            {
                //scelta posizione
                k = Random.Range(0, Bonuses.Length);
                // Starting from a random anchor, scans forward with wraparound to the first anchor
                // still active. Example: with 3 anchors, starting at 2 and finding it taken, it
                // tries 0. After checking every anchor it gives up and stops placing.
                j = 0;
                while (!Bonuses[k].gameObject.activeSelf)
                {
                    k = (k + 1) % Bonuses.Length;
                    if (++j >= Bonuses.Length) 
                    {
                        return;
                    }
                }
                //scelta del bonus
                r = Random.Range(0, bSet.Bonuses.Length);
                // Avoids repeating the previous bonus type by taking the next one. With a single
                // prefab, (0+1)%1 is 0, so the same type is still used.
                if (r == old)
                {
                    r = (r + 1) % bSet.Bonuses.Length;
                }
                go = Instantiate(bSet.Bonuses[r], Bonuses[k].position, Bonuses[k].rotation) as GameObject;
                old = r;
                go.transform.parent = this.transform;
                BonusList.Add(go);
                // Deactivating the anchor marks it taken for later iterations and for the scan
                // above.
                Bonuses[k].gameObject.SetActive(false);
            }
        }
        else
        {
            // In multiplayer, placement does not use Random: a static counter cycles the bonus
            // types across all chunks. Example: with 3 types and the counter at 5, the types are
            // 2, then 0, then 1.
            r = RoadBuilder.multiplayerBonusType++ % bSet.Bonuses.Length;
            k = 0;
            go = Instantiate(bSet.Bonuses[r], Bonuses[k].position, Bonuses[k].rotation) as GameObject;
            go.transform.parent = this.transform;
            BonusList.Add(go);
            Bonuses[k].gameObject.SetActive(false);
            // The first anchor always gets a bonus and the last one does too when there are at
            // least two. Anchor 1 gets a third bonus only with three or more anchors and the flag
            // set.
            if(Bonuses.Length > 1)
            {
                r = RoadBuilder.multiplayerBonusType++ % bSet.Bonuses.Length;
                k = Bonuses.Length - 1;
                go = Instantiate(bSet.Bonuses[r], Bonuses[k].position, Bonuses[k].rotation) as GameObject;
                go.transform.parent = this.transform;
                BonusList.Add(go);
                Bonuses[k].gameObject.SetActive(false);
                if (Bonuses.Length > 2 && RoadBuilder.multiplayerBonusNumber)
                {
                    r = RoadBuilder.multiplayerBonusType++ % bSet.Bonuses.Length;
                    k = 1;
                    go = Instantiate(bSet.Bonuses[r], Bonuses[k].position, Bonuses[k].rotation) as GameObject;
                    go.transform.parent = this.transform;
                    BonusList.Add(go);
                    Bonuses[k].gameObject.SetActive(false);
                }
            }
            // Flipping the flag on every multiplayer call makes chunks with three or more anchors
            // take turns between two and three bonuses.
            RoadBuilder.multiplayerBonusNumber = !RoadBuilder.multiplayerBonusNumber;
        }
        
    }

    void Start()
    {
        //per forzare l'awake di tutti i figli ed attivarne i rispettivi collider, che vengono registrati alla regione in RoadBuilder
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        // After the toggle, spawned props and Items start inactive; Items come back only through
        // OnBecameVisible.
        foreach (GameObject g in PropsList)
        {
            g.SetActive(false);
        }
        foreach (GameObject g in Items)
        {
            g.SetActive(false);
        }
    }

    /// <summary>
    /// Items are shown while any camera sees the chunk's renderer and hidden again in
    /// OnBecameInvisible.
    /// </summary>
    void OnBecameVisible()
    {
        if(!hasRenderer)
        {
            return;
        }

        ///ATTIVA LE NOTE
        foreach (GameObject g in Items)
        {
            g.SetActive(true);
        }

    }
    void OnBecameInvisible()
    {
		if(!hasRenderer)
        {
            return;
        }
		
        //disattiva le note 
        if (Items != null)
        {
            foreach (GameObject g in Items)
            {
                // The Unity boolean test also skips entries whose objects have been destroyed.
                if (g)
                {
                    g.SetActive(false);
                }
            }
        }

        
    }
}
