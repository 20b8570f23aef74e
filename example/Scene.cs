// The race scene as the editor would hold it, built in code since scene files are not written,
// and the host's part of each frame: triggers and visibility. The example and the tests load it.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Drakkar;

/// <summary>
/// Load fills these fields and Run steps the loaded scene, so a Scene is used after Load returns
/// it.
/// </summary>
public class Scene
{
    public RoadBuilder Builder;
    public Car_SC Player, AI;
    public Camera_SC Camera;
    public ShadowBlob Blob;
    public ShockWaveDriver Wave;
    public Camera ShadowCamera;
    public WheelGFX ShowWheel;
    public GameObject Ground;
    /// <summary>
    /// Templates by name, filled by Prop and Chunk; a repeated name replaces the earlier entry.
    /// </summary>
    public Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Chunks last sent OnBecameVisible, so each change of visibility is sent once, not every
    /// frame.
    /// </summary>
    HashSet<RoadChunk> visible = new HashSet<RoadChunk>();
    Transform prefabs;

    /// <summary>
    /// Loads a new scene; with a layout, the road replays it.
    /// </summary>
    public static Scene Load(TrackDescriptor layout = null)
    {
        // Load can be called more than once in a process, so the shared object list and static
        // game state are reset first; the example's replay relies on this.
        GameObject.all.Clear();
        global::Player.Multiplayer = false;
        global::Player.SaveGame = new global::Player.SaveData();
        Achievements.MaxSpeedUnlocked = Achievements.ObstaclesUnlocked = false;
        // GameManager_SC.Awake sizes Car_SC.Cars from this, and the two cars take slots 0 and 1,
        // so it must be at least 2.
        GameManager_SC.CarsNumber = 2;
        Scene s = new Scene();
        GameObject root = new GameObject("Prefabs");
        // The templates sit under an inactive root, which keeps them out of the running scene; the
        // builder instantiates copies of them.
        root.SetActive(false);
        s.prefabs = root.transform;
        GameObject scene = new GameObject("Scene");
        // The scene root stays inactive until every field is set, so Awake runs on activation
        // rather than on AddComponent; Car_SC.Awake reads WheelSet, which is only assigned after
        // the component is added.
        scene.SetActive(false);

        // Tree: threshold 30, not oriented with the track, not following pitch, one static
        // 500-vertex part, plus a ShadowAligner child as its Shadow.
        RoadProp tree = s.Prop("Tree", 30, false, false, 500);
        tree.Shadow = s.Make("Shadow", tree.transform, Vector3.zero).AddComponent<ShadowAligner>();
        RoadProp rock = s.Prop("Rock", 180, false, true, 300);
        // House gets two static parts of 1200 and 800 vertices; Arch is given no mesh sizes, so it
        // has no static parts.
        RoadProp house = s.Prop("House", 0, true, false, 1200, 800);
        RoadProp arch = s.Prop("Arch", 0, true, false);
        RoadObstacle barrier = s.Make("Barrier", s.prefabs, Vector3.zero).AddComponent<RoadObstacle>();
        barrier.gameObject.AddComponent<Collider>().isTrigger = true;
        barrier.CollisionFX = s.Make("Sparks", s.prefabs, Vector3.zero);

        GameObject builder = s.Make("RoadBuilder", scene.transform, Vector3.zero);
        builder.tag = "RoadBuilder";
        s.Builder = builder.AddComponent<RoadBuilder>();
        GameObject straight = s.Chunk("Straight", 0);
        // One Straight template fills three slots: the road runs straight, straight, a 10-degree
        // curve, straight, each chunk placed at the previous chunk's NextLink.
        s.Builder.Chunks = new[] { straight, straight, s.Chunk("Curve", 10), straight };
        // Outer and middle anchors share one array of three props, while inner anchors leave out
        // the house.
        s.Builder.OuterProps = s.Builder.MiddleProps = new[] { tree.gameObject, rock.gameObject, house.gameObject };
        s.Builder.InnerProps = new[] { tree.gameObject, rock.gameObject };
        s.Builder.TrackProps = new[] { arch.gameObject };
        s.Builder.ObstacleProps = new[] { barrier.gameObject };
        s.Builder.OuterChance = 0.7f;
        s.Builder.MiddleChance = s.Builder.InnerChance = 0.5f;
        s.Builder.TrackChance = 0.3f;
        s.Builder.ObstacleChance = 1;
        // Each chunk gets between one and two bonuses, taken from Shield and SpeedUp.
        s.Builder.BonusSettings = new Bonus_Settings { Bonuses = new[] { s.Make("Shield", s.prefabs, Vector3.zero), s.Make("SpeedUp", s.prefabs, Vector3.zero) }, MinBonusesPerChunk = 1, MaxBonusesPerChunk = 2 };
        // Null makes the builder roll props at random and record them; a descriptor makes it
        // replay that layout.
        s.Builder.Descriptor = layout;
        s.Ground = s.Make("Ground", scene.transform, Vector3.zero);
        s.Ground.AddComponent<Collider>();

        // The player's car is number 0 at z 5; the AI is number 1, 3 to the right and 3 behind at
        // z 2.
        s.Player = s.Car("Player", scene.transform, new Vector3(0, 0.35f, 5), 0, false);
        s.AI = s.Car("AI", scene.transform, new Vector3(3, 0.35f, 2), 1, true);
        // The blob is a child of the player's car, casts for the car itself and has Layers set to
        // 1.
        s.Blob = s.Make("Blob", s.Player.transform, Vector3.zero).AddComponent<ShadowBlob>();
        s.Blob.gameObject.AddComponent<Renderer>();
        s.Blob.gameObject.AddComponent<QuadMapper>().col = new Color(0.3f, 0.3f, 0.3f);
        s.Blob.Caster = s.Player.transform;
        s.Blob.Layers = 1;

        GameObject cam = s.Make("Main Camera", scene.transform, new Vector3(0, 4, -3));
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        s.Camera = cam.AddComponent<Camera_SC>();
        s.Camera.car = s.Player.transform;
        s.Camera.Music = cam.AddComponent<SoundFX>();

        GameManager_SC gm = s.Make("GameManager", scene.transform, Vector3.zero).AddComponent<GameManager_SC>();
        // Every public D_HudElement field of GameManager_SC gets a child element named after the
        // field, driven by itself and given its own tracker, so no HUD slot is left null when
        // Awake runs.
        foreach (FieldInfo f in typeof(GameManager_SC).GetFields())
        {
            if (f.FieldType == typeof(D_HudElement))
            {
                D_HudElement e = s.Make(f.Name, gm.transform, Vector3.zero).AddComponent<D_HudElement>();
                e.DrivenBy = e;
                e.Tracker = e.gameObject.AddComponent<D_Tracker>();
                f.SetValue(gm, e);
            }
        }
        s.Make("GUI", scene.transform, Vector3.zero).AddComponent<D_DrakkarGUI>();
        s.Make("MiniMap", scene.transform, Vector3.zero).AddComponent<MiniMapBuilder>().MapCamera = s.Make("MapCamera", scene.transform, new Vector3(0, 100, 0)).AddComponent<Camera>();
        s.Make("Spawner", scene.transform, Vector3.zero).AddComponent<D_MainSpawner>();
        GameObject shadowCam = s.Make("ShadowCamera", scene.transform, new Vector3(0, 20, 0));
        // The shadow camera, 20 up, is pitched 90 degrees so it looks straight down on the road.
        shadowCam.transform.rotation = Quaternion.Euler(90, 0, 0);
        s.ShadowCamera = shadowCam.AddComponent<Camera>();
        shadowCam.AddComponent<ShadowManager>();
        s.Wave = s.Make("ShockWave", scene.transform, new Vector3(0, 0, 60)).AddComponent<ShockWaveDriver>();
        s.Wave.MaxTime = 1;
        // The wave rises to 2 halfway through its 1-second run and is back at 0 at the end; it
        // starts 60 along z, on the second chunk.
        s.Wave.VerticalMovement = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 2), new Keyframe(1, 0));
        s.Make("Screenshotter", scene.transform, Vector3.zero).AddComponent<Screenshotter>();
        // A lone wheel 10 to the side with only a steering mesh child, used to show WheelGFX
        // steering apart from any car.
        GameObject show = s.Make("ShowWheel", scene.transform, new Vector3(10, 0.5f, 0));
        show.AddComponent<WheelCollider>().radius = 0.35f;
        s.ShowWheel = s.Make("Mesh", show.transform, Vector3.zero).AddComponent<WheelGFX>();
        s.ShowWheel.Steering = true;

        // Activation here runs every Awake with all references in place.
        scene.SetActive(true);
        return s;
    }

    /// <summary>
    /// Runs frames, then does what the host would: a car reaching an obstacle enters its trigger,
    /// and chunks near the player's car become visible.
    /// </summary>
    public void Run(int frames)
    {
        // Each frame the engine step comes first, so visibility and triggers use the positions
        // that step produced.
        for (int i = 0; i < frames; i++)
        {
            Application.Run(1);
            foreach (RoadChunk chunk in Builder.chunks)
            {
                // A chunk is drawn, and so seen, once it has started.
                bool near = chunk.started && Vector3.Distance(chunk.transform.position, Player.transform.position) < 120;
                if (near != visible.Contains(chunk))
                {
                    chunk.gameObject.SendMessage(near ? "OnBecameVisible" : "OnBecameInvisible");
                    // Worked case: a started chunk 80 from the car and absent from visible is near
                    // but not contained, so OnBecameVisible is sent and Add succeeds; once it lies
                    // beyond 120 the message is OnBecameInvisible, Add fails because the chunk is
                    // present, and Remove takes it out.
                    if (!visible.Add(chunk))
                    {
                        visible.Remove(chunk);
                    }
                }
                // Obstacles are walked over a copy, so a handler that changes the list does not
                // disturb the loop.
                foreach (GameObject o in chunk.ObstaclesList.ToArray())
                {
                    foreach (Car_SC car in new[] { Player, AI })
                    {
                        // Activity is checked for each car, so an obstacle made inactive by the
                        // first car's message is not sent to the second; within 2 of an obstacle
                        // counts as entering its trigger.
                        if (o.activeSelf && Vector3.Distance(o.transform.position, car.transform.position) < 2)
                        {
                            o.SendMessage("OnTriggerEnter", car.GetComponent<Collider>());
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The parent is set before localPosition, so the position is relative to the parent.
    /// </summary>
    GameObject Make(string name, Transform parent, Vector3 position)
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent;
        g.transform.localPosition = position;
        return g;
    }

    /// <summary>
    /// A prop prefab with a static child for each mesh size given.
    /// </summary>
    RoadProp Prop(string name, float threshold, bool withTrack, bool followPitch, params int[] meshes)
    {
        RoadProp p = Make(name, prefabs, Vector3.zero).AddComponent<RoadProp>();
        p.RotationThreshold = threshold;
        p.OrientWithTrack = withTrack;
        p.FollowPitch = followPitch;
        foreach (int vertices in meshes)
        {
            GameObject part = Make(name + "Part" + vertices, p.transform, Vector3.up);
            part.isStatic = true;
            part.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[vertices] };
        }
        p.CollectBatchables();
        Prefabs[name] = p.gameObject;
        return p;
    }

    /// <summary>
    /// A curve of 0 gives a straight chunk. Anchors lie between z 15 and 40 on a 50-long chunk,
    /// with spline nodes at 0 and 25 and NextLink at 50 turned by the curve in degrees, where the
    /// next chunk starts.
    /// </summary>
    GameObject Chunk(string name, float curve)
    {
        GameObject g = Make(name, prefabs, Vector3.zero);
        Prefabs[name] = g;
        g.AddComponent<Renderer>();
        RoadChunk c = g.AddComponent<RoadChunk>();
        c.Type = curve == 0 ? CHUNK_TYPE.STRAIGHT : CHUNK_TYPE.CURVE;
        c.CurveValue = curve;
        // Outer anchors form two rows, at z 15 and 35, each with x -14 and 14, so four anchors.
        c.OuterProps = Anchors(g, "Outer", new[] { -14f, 14 }, 15, 35);
        c.MiddleProps = Anchors(g, "Middle", new[] { -9f, 9 }, 10, 30);
        c.InnerProps = Anchors(g, "Inner", new[] { -6f, 6 }, 20, 40);
        c.TrackProps = Anchors(g, "Track", new[] { -4.5f, 4.5f }, 25);
        // One obstacle anchor on the centre line at z 30; the bonus row has three anchors across
        // the road at z 20.
        c.Obstacles = Anchors(g, "Obstacle", new[] { 0f }, 30);
        c.Bonuses = Anchors(g, "Bonus", new[] { -2f, 0, 2 }, 20);
        c.SplineNodes = new[] { Make("Node", g.transform, Vector3.zero).transform, Make("Node", g.transform, new Vector3(0, 0, 25)).transform };
        c.NextLink = Make("NextLink", g.transform, new Vector3(0, 0, 50)).transform;
        c.NextLink.localRotation = Quaternion.Euler(0, curve, 0);
        c.Items = new[] { Make("Note", g.transform, new Vector3(0, 1, 10)), Make("Note", g.transform, new Vector3(0, 1, 40)) };
        return g;
    }

    /// <summary>
    /// Anchors are made row by row, each z taking every x, so xs -14, 14 with zs 15, 35 give
    /// (-14,15), (14,15), (-14,35), (14,35).
    /// </summary>
    Transform[] Anchors(GameObject chunk, string name, float[] xs, params float[] zs)
    {
        var anchors = new List<Transform>();
        foreach (float z in zs)
        {
            foreach (float x in xs)
            {
                anchors.Add(Make(name, chunk.transform, new Vector3(x, 0, z)).transform);
            }
        }
        return anchors.ToArray();
    }

    /// <summary>
    /// Layer 10, a 1000-mass body and a collider; WheelSet is assigned here, before activation,
    /// which Car_SC.Awake needs.
    /// </summary>
    Car_SC Car(string name, Transform parent, Vector3 position, int number, bool ai)
    {
        GameObject root = Make(name, parent, position);
        root.layer = 10;
        root.AddComponent<Rigidbody>().mass = 1000;
        root.AddComponent<Collider>();
        Car_SC car = root.AddComponent<Car_SC>();
        car.PlayerNumber = number;
        car.AI = ai;
        car.SteeringLimitation = 10;
        car.ObstacleSpeedReduction = 0.6f;
        car.EngineConfig = new EngineConfig
        {
            CentreOfMassLow = 0.3f, CentreOfMassBack = 0.1f, Grip = 1, AntiRoll = 1000, SkidsMinimumVelocity = 2,
            MaxSpeed = 30, UphillPowerGain = 0.2f, DownhillSpeedGain = 5, OffRoadSpeedDecrease = 6, AeroLift = 10,
            MaxSteering = 25, Acceleration = 8000, Breaking = 1500, BreakingPartition = 2,
            Power = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0.3f))
        };
        car.BonusConfig = new BonusConfig { SpeedGripIncrease = 0.5f, SpeedRollBarIncrease = 500, SpeedMaxVelocityIncrease = 10, SpeedAeroLiftIncrease = 5, SpeedAcceleration = 3000 };
        // Sensors sit half a unit up and one ahead of the car's centre, with a SensorsLeveler
        // beside them.
        GameObject sensors = Make("Sensors", root.transform, new Vector3(0, 0.5f, 1));
        car.Sensors = sensors.AddComponent<CarSensors>();
        car.Sensors.ChasingGripBonus = 0.2f;
        car.Sensors.ChasingVelocityBonus = 3;
        car.Sensors.ChasingAccelerationBonus = 1000;
        sensors.AddComponent<SensorsLeveler>();
        car.OffroadSound = Make("OffroadSound", root.transform, Vector3.zero).AddComponent<SoundFX>();
        car.SkidSound = Make("SkidSound", root.transform, Vector3.zero).AddComponent<SoundFX>();
        WheelsManager set = Make("WheelSet", root.transform, Vector3.zero).AddComponent<WheelsManager>();
        car.WheelSet = set;
        set.WheelRenderer = Make("WheelMeshes", set.transform, Vector3.zero).AddComponent<Renderer>();
        set.WheelRenderer.sharedMaterial = new Material { name = "wheels" };
        set.FrontL = Wheel(set, "FrontL", -0.8f, 1.3f);
        set.FrontR = Wheel(set, "FrontR", 0.8f, 1.3f);
        set.RearL = Wheel(set, "RearL", -0.8f, -1.3f);
        set.RearR = Wheel(set, "RearR", 0.8f, -1.3f);
        return car;
    }

    /// <summary>
    /// Each wheel has a 0.35 radius and 0.2 of suspension; its mesh transform hangs under a
    /// separate Pivot, with skid and dust particle systems beside it.
    /// </summary>
    Wheel Wheel(WheelsManager set, string name, float x, float z)
    {
        GameObject g = Make(name, set.transform, new Vector3(x, 0, z));
        WheelCollider c = g.AddComponent<WheelCollider>();
        c.radius = 0.35f;
        c.suspensionDistance = 0.2f;
        Wheel w = g.AddComponent<Wheel>();
        w.Pivot = Make("Pivot", g.transform, Vector3.zero).transform;
        w.WheelGfx = Make("WheelGfx", w.Pivot, Vector3.zero).transform;
        w.SkidFX = Make("Skids", g.transform, Vector3.zero).AddComponent<ParticleSystem>();
        w.OffroadFX = Make("Dust", g.transform, Vector3.zero).AddComponent<ParticleSystem>();
        return w;
    }
}
