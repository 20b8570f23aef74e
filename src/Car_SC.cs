/*
 * A car component that links itself into its WheelSet in Awake and takes its slot in the shared
 * Cars array in Start. Each physics step it sets the WheelSet's throttle, brake and steering,
 * either from the arrow keys or, for AI, from its offset to the path. The same step turns the
 * WheelSet's normalised path position into a distance from the start and ranks the car against
 * every registered car by that distance. Cars is created by GameManager_SC.Awake, so it must exist
 * before any car's Start runs. Other code reaches the car through Get_Msg and the MSG_ sound
 * methods.
 */
using UnityEngine;
using Drakkar;

/// <summary>
/// A car: hands itself to its WheelSet, drives it each step (from the keys, or as AI towards the
/// path) and keeps its place in the race.
/// </summary>
public class Car_SC : MonoBehaviour
{
    /// <summary>
    /// One slot per PlayerNumber; a slot stays null until that car's Start runs, and null slots are
    /// skipped wherever Cars is walked.
    /// </summary>
    public static Car_SC[] Cars;
    public WheelsManager WheelSet;
    public EngineConfig EngineConfig;
    public BonusConfig BonusConfig;
    public CarSensors Sensors;
    public SoundFX OffroadSound, SkidSound;
    public bool AI;
    public int PlayerNumber;
    public float SteeringLimitation;
    public float ObstacleSpeedReduction = 0.5f;
    internal Rigidbody _rigidbody;
    internal Transform _transform;
    internal RoadBuilder Builder;
    internal int RacePosition;
    internal float lengthFromStart;
    internal float steering;
    internal float ghosting;
    internal bool currentShieldActive;
    internal bool currentSpeedUpActive;
    internal int obstaclesHit;
    /// <summary>
    /// The AI's relative distance from the previous step, kept for the closing-rate term; it starts
    /// at 0, so the first step's rate term uses the whole distance.
    /// </summary>
    float lastDistanceFromPath;

    void Awake()
    {
        _transform = transform;
        _rigidbody = GetComponent(typeof(Rigidbody)) as Rigidbody;
        // WheelSet must already be assigned when Awake runs, or these two lines fail.
        WheelSet.Car = this;
        WheelSet.Car_T = _transform;
    }

    void Start()
    {
        Builder = RoadBuilder.instance;
        // PlayerNumber must lie within Cars, whose length is GameManager_SC.CarsNumber.
        Cars[PlayerNumber] = this;
        WheelSet.SetMaterials();
    }

    void FixedUpdate()
    {
        if (AI)
        {
            WheelSet.accelerationForce = true;
            WheelSet.breakingTorque = false;
            // Towards the path's side, eased by how fast the car closes on it; WheelSet clamps the
            // result to MaxSteering.
            steering = WheelSet.relativeDistanceFromPath * 3 + (WheelSet.relativeDistanceFromPath - lastDistanceFromPath) / Time.deltaTime * 3;
            lastDistanceFromPath = WheelSet.relativeDistanceFromPath;
        }
        else
        {
            WheelSet.accelerationForce = Input.GetKey(KeyCode.UpArrow);
            WheelSet.breakingTorque = Input.GetKey(KeyCode.DownArrow);
            // Right minus left: both held or neither gives 0, right alone with MaxSteering 25
            // gives 25, left alone gives -25.
            steering = ((Input.GetKey(KeyCode.RightArrow) ? 1 : 0) - (Input.GetKey(KeyCode.LeftArrow) ? 1 : 0)) * EngineConfig.MaxSteering;
        }
        // A normalised position of 0.25 on a path 200 long gives 50 from the start.
        lengthFromStart = WheelSet.normalizedPathPosition * Builder.Path.Length;
        // Rank is 1 plus the number of registered cars strictly further from the start, so the car
        // never counts itself and cars at equal length share a rank; with cars at 80 and 50, the
        // first is 1 and the second 2.
        RacePosition = 1;
        foreach (Car_SC car in Cars)
        {
            if (car != null && car.lengthFromStart > lengthFromStart)
            {
                RacePosition++;
            }
        }
    }

    void Update()
    {
        // Only the car the camera follows drives the camera's tilting, once per frame.
        if (IsFollowedByCamera())
        {
            Camera_SC.instance.HandleTilting();
        }
    }

    public bool HasShield()
    {
        return currentShieldActive;
    }

    public bool HasSpeedUp()
    {
        return currentSpeedUpActive;
    }

    public bool IsLocalCar()
    {
        // Outside multiplayer every car is local; in multiplayer only the car numbered
        // RemotePlayer is not.
        return !Player.Multiplayer || PlayerNumber != Player.RemotePlayer;
    }

    public bool IsFollowedByCamera()
    {
        return Camera_SC.instance.FollowingPlayerNumber == PlayerNumber;
    }

    /// <summary>
    /// Any message other than "hit" is ignored.
    /// </summary>
    public void Get_Msg(string msg, Car_SC sender)
    {
        if (msg == "hit")
        {
            // Skids are forced for a second after the hit.
            WheelSet.skidTime = 1;
        }
    }

    public void MSG_PlayOffroadSound()
    {
        OffroadSound.Play();
    }

    public void MSG_StopOffroadSound()
    {
        OffroadSound.Stop();
    }

    public void MSG_PlaySkidSound()
    {
        SkidSound.Play();
    }

    public void MSG_StopSkidSound()
    {
        SkidSound.Stop();
    }
}

[System.Serializable]
public class EngineConfig
{
    public float CentreOfMassLow, CentreOfMassBack;
    public float Grip, AntiRoll, SkidsMinimumVelocity;
    public float MaxSpeed, UphillPowerGain, DownhillSpeedGain, OffRoadSpeedDecrease, AeroLift;
    public float MaxSteering, Acceleration, Breaking, BreakingPartition;
    public AnimationCurve Power;

    /// <summary>
    /// The engine's power at a ratio of speed to MaxSpeed.
    /// </summary>
    public float GetPower(float ratio)
    {
        return Power.Evaluate(ratio);
    }
}

[System.Serializable]
public class BonusConfig
{
    public float SpeedGripIncrease, SpeedRollBarIncrease, SpeedMaxVelocityIncrease, SpeedAeroLiftIncrease, SpeedAcceleration;
}
