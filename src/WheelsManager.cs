/*
 * Runs the car's driving physics across four Wheel components. LateUpdate finds where the car sits
 * along the road path. FixedUpdate sets tyre grip, samples ground contact per wheel and applies
 * anti-roll per axle, drives offroad and skid effects and sounds, caps speed, adds downforce,
 * clamps steering, then pushes drive force and brake torque and applies any pending obstacle
 * impulse. Both updates do nothing in customize mode. Car and Car_T are read but not assigned
 * here, so they must hold values before the updates run.
 */
using UnityEngine;
using Drakkar;


public class WheelsManager : MonoBehaviour
{
    public Wheel FrontL;
    public Wheel FrontR;
    public Wheel RearL;
    public Wheel RearR;
    internal GameObject _gameObject;
    internal Vector3 carPos;
    internal Transform FrontL_T;
    internal Transform FrontR_T;
    internal Transform RearL_T;
    internal Transform RearR_T;
    internal Transform Car_T;
    internal WheelHit FL_hit;
    internal WheelHit FR_hit;
    internal WheelHit RL_hit;
    internal WheelHit RR_hit;
    internal float Velocity;
    /// <summary>
    /// Highest Velocity seen since Start.
    /// </summary>
    internal float maxVelocity = 0;
    internal bool customizeMode = false;
    internal bool accelerationForce;
    internal bool breakingTorque;
    internal bool grounded;
    internal PathPosition pathPosition;
    internal float distanceFromPath;
    internal float relativeDistanceFromPath;
    internal float lift;
    /// <summary>
    /// Fraction of suspension travel hanging out per side, where 0 is fully compressed and 1 fully
    /// extended; both reset to 1 each step.
    /// </summary>
    private float travelL, travelR;
    private float antiRollForce;
    private bool groundedL;
    private bool groundedR;
    private bool skidding;
    internal float normalizedPathPosition;
    internal Vector3 impulse;
    internal bool applyImpulse;
    internal bool obstacleHit;
    internal Car_SC Car;
    internal Material wheelMaterial;
    public Renderer WheelRenderer;
    internal Transform _transform;
    internal bool mustSkid;
    /// <summary>
    /// Seconds of forced skidding left; FixedUpdate counts it down and keeps it within 0 to 50.
    /// </summary>
    internal float skidTime;
    public const int OffroadLayer = 9;
    Vector3 v3;
    /// <summary>
    /// Reused for every drive-direction calculation instead of building a new matrix each step.
    /// </summary>
    Matrix4x4 mat = new Matrix4x4();
    float maxSpeed;
    float currentMaxSpeed;
    WheelFrictionCurve friction;
    Renderer _renderer;

    void Start()
    {
        _gameObject = gameObject;
        _transform = transform;
        FrontL_T = FrontL.transform;
        FrontR_T = FrontR.transform;
        RearL_T = RearL.transform;
        RearR_T = RearR.transform;
        RearL.StopFXs();
        // Reading Renderer.material gives this renderer its own material instance, so later edits
        // to wheelMaterial leave the shared asset alone.
        WheelRenderer.material = WheelRenderer.material;
        ActivateWheels();
        maxVelocity = 0;
        if (!customizeMode)
        {

            // Lowers the rigidbody's centre of mass and moves it back by the engine settings.
            // Outside customize mode this happens once.
            v3 = Car._rigidbody.centerOfMass;
            v3.y -= Car.EngineConfig.CentreOfMassLow;
            v3.z -= Car.EngineConfig.CentreOfMassBack;
            Car._rigidbody.centerOfMass = v3;
        }
        _renderer = GetComponentInChildren(typeof(Renderer)) as Renderer;
    }

    void LateUpdate()
    {
        if (customizeMode)
            return;

        carPos = Car_T.position;
        // Both arguments go by ref; the next line measures the sideways offset of carPos in the
        // car's frame after the call, with the sign giving the side.
        RoadBuilder.instance.Path.GetPositionOnPath(ref pathPosition, ref carPos);
        relativeDistanceFromPath = Car._transform.InverseTransformPoint(carPos).x;
        distanceFromPath = Mathf.Abs(relativeDistanceFromPath);
        normalizedPathPosition = RoadBuilder.instance.Path.NormalizedPosition(pathPosition);
    }


    void FixedUpdate()
    {

        if (customizeMode)
            return;

        if (Car._rigidbody.isKinematic) return;

        // Base grip plus the speed-up and chasing bonuses, e.g. Grip 1 with a 0.5 speed-up bonus
        // gives 1.5.
        float gripStiffness = Car.EngineConfig.Grip + (Car.HasSpeedUp() ? Car.BonusConfig.SpeedGripIncrease : 0) + (Car.Sensors.chasing ? Car.Sensors.ChasingGripBonus : 0);

        // WheelFrictionCurve is a struct, so each curve is copied, changed and assigned back;
        // changing the property's value in place would not reach the collider.
        friction = FrontL.wheelCollider.sidewaysFriction;
        friction.stiffness = gripStiffness;
        FrontL.wheelCollider.sidewaysFriction = friction;

        friction = FrontR.wheelCollider.sidewaysFriction;
        friction.stiffness = gripStiffness;
        FrontR.wheelCollider.sidewaysFriction = friction;

        friction = RearL.wheelCollider.sidewaysFriction;
        friction.stiffness = gripStiffness;
        RearL.wheelCollider.sidewaysFriction = friction;

        friction = RearR.wheelCollider.sidewaysFriction;
        friction.stiffness = gripStiffness;
        RearR.wheelCollider.sidewaysFriction = friction;

        friction = FrontL.wheelCollider.forwardFriction;
        friction.stiffness = gripStiffness;
        FrontL.wheelCollider.forwardFriction = friction;

        friction = FrontR.wheelCollider.forwardFriction;
        friction.stiffness = gripStiffness;
        FrontR.wheelCollider.forwardFriction = friction;

        friction = RearL.wheelCollider.forwardFriction;
        friction.stiffness = gripStiffness;
        RearL.wheelCollider.forwardFriction = friction;

        friction = RearR.wheelCollider.forwardFriction;
        friction.stiffness = gripStiffness;
        RearR.wheelCollider.forwardFriction = friction;


        // Per-step results start from the airborne state before any wheel is sampled.
        int onOffroadWheels = 0;
        travelL = 1;
        travelR = 1;
        skidding = false;
        grounded = false;

        groundedL = FrontL.wheelCollider.GetGroundHit(out FL_hit);
        grounded |= groundedL;
        // Hides systems whose particles have all died before this step's play calls switch any of
        // them back on.
        FrontL.TurnOffParticles();
        FrontR.TurnOffParticles();
        RearL.TurnOffParticles();
        RearR.TurnOffParticles();

        if (groundedL)
        {

            // Example: hit 0.6 below the wheel, radius 0.4 and suspension 0.4 give (0.6 - 0.4) /
            // 0.4 = 0.5.
            travelL = (-FrontL_T.InverseTransformPoint(FL_hit.point).y - FrontL.wheelCollider.radius) / FrontL.wheelCollider.suspensionDistance;
            // up.y above 0.4 means the car is tilted less than about 66 degrees; wheels on the
            // offroad layer count only then.
            if (Car._transform.up.y > 0.4f && FL_hit.collider.gameObject.layer == OffroadLayer)
            {
                onOffroadWheels++;
                FrontL.PlayOffroad();
            }
            else
            {
                FrontL.StopOffroad();
            }
        }

        groundedR = FrontR.wheelCollider.GetGroundHit(out FR_hit);
        grounded |= groundedR;
        if (groundedR)
        {
            travelR = (-FrontR_T.InverseTransformPoint(FR_hit.point).y - FrontR.wheelCollider.radius) / FrontR.wheelCollider.suspensionDistance;
            if (Car._transform.up.y > 0.4f && FR_hit.collider.gameObject.layer == OffroadLayer)
            {
                onOffroadWheels++;
                FrontR.PlayOffroad();
            }
            else
            {
                FrontR.StopOffroad();
            }
        }
        // The more extended side is pushed down and the other side up: travelL 0.8, travelR 0.3
        // and AntiRoll 5000 give 2500 down on the left and 2500 up on the right.
        antiRollForce = (travelL - travelR) * Car.EngineConfig.AntiRoll;
        if (groundedL)
            Car._rigidbody.AddForceAtPosition(FrontL_T.up * -antiRollForce, FrontL_T.position);
        if (groundedR)
            Car._rigidbody.AddForceAtPosition(FrontR_T.up * antiRollForce, FrontR_T.position);

        // The grounded and travel fields are reused for the rear axle, so from here they hold rear
        // values.
        groundedL = RearL.wheelCollider.GetGroundHit(out RL_hit);
        grounded |= groundedL;
        if (groundedL)
        {
            travelL = (-RearL_T.InverseTransformPoint(RL_hit.point).y - RearL.wheelCollider.radius) / RearL.wheelCollider.suspensionDistance;
            if (Car._transform.up.y > 0.4f && RL_hit.collider.gameObject.layer == OffroadLayer)
            {
                onOffroadWheels++;
                RearL.PlayOffroad();
            }
            else
            {
                RearL.StopOffroad();
                // Only rear wheels that are off the offroad layer count toward skidding, when
                // either slip exceeds the threshold.
                skidding |= Mathf.Max(Mathf.Abs(RL_hit.sidewaysSlip), Mathf.Abs(RL_hit.forwardSlip)) > Car.EngineConfig.SkidsMinimumVelocity;
            }
        }

        groundedR = RearR.wheelCollider.GetGroundHit(out RR_hit);
        grounded |= groundedR;
        if (groundedR)
        {
            travelR = (-RearR_T.InverseTransformPoint(RR_hit.point).y - RearR.wheelCollider.radius) / RearR.wheelCollider.suspensionDistance;
            if (Car._transform.up.y > 0.4f && RR_hit.collider.gameObject.layer == OffroadLayer)
            {
                onOffroadWheels++;
                RearR.PlayOffroad();
            }
            else
            {
                RearR.StopOffroad();
                skidding |= Mathf.Max(Mathf.Abs(RR_hit.sidewaysSlip), Mathf.Abs(RR_hit.forwardSlip)) > Car.EngineConfig.SkidsMinimumVelocity;
            }
        }


        // Rear anti-roll works only above speed 5, and speed-up adds its roll bar bonus.
        if (Velocity > 5f)
            antiRollForce = (travelL - travelR) * (Car.EngineConfig.AntiRoll +
                (Car.HasSpeedUp() ? Car.BonusConfig.SpeedRollBarIncrease : 0));
        else
            antiRollForce = 0;



        if (groundedL)
            Car._rigidbody.AddForceAtPosition(RearL_T.up * -antiRollForce, RearL_T.position);
        if (groundedR)
            Car._rigidbody.AddForceAtPosition(RearR_T.up * antiRollForce, RearR_T.position);

        if (onOffroadWheels > 0)
        {
            Car.MSG_PlayOffroadSound();
        }
        else
        {
            Car.MSG_StopOffroadSound();
        }


        // A positive skidTime forces skidding and burns down by one physics step.
        mustSkid = skidTime > 0;
        if (mustSkid)
        {
            skidding = true;
            skidTime -= Time.fixedDeltaTime;
        }
        skidTime = Mathf.Clamp(skidTime, 0, 50);
        // Skid effects change only when the car is upright with both rear wheels grounded, or when
        // forced; otherwise they keep their last state.
        if ((Car._transform.up.y > 0.4f && groundedL && groundedR) || mustSkid)
        {
            if (skidding | mustSkid)
            {
                RearL.PlaySkids(mustSkid);
                RearR.PlaySkids(mustSkid);
                Car.MSG_PlaySkidSound();
            }
            else
            {
                RearL.StopSkids();
                RearR.StopSkids();
                Car.MSG_StopSkidSound();
            }
        }

        v3 = Car._rigidbody.velocity;
        Vector3 forward = Car.Builder.Path.Nodes[pathPosition.lastNode].forward;
        forward.y = 0;
        // The car's up against the flattened path direction: positive when the nose points down
        // the slope, negative when climbing.
        float dot = Vector3.Dot(Car_T.up, forward.normalized);
        // Only the climbing part feeds uphillPower, e.g. dot -0.2 with gain 1 gives 0.2; dot then
        // keeps only the downhill part.
        float uphillPower = Mathf.Clamp01(-dot) * Car.EngineConfig.UphillPowerGain;
        dot = Mathf.Clamp01(dot);
        // An active shield cuts the offroad penalty to a third: MaxSpeed 50, two offroad wheels
        // and decrease 5 give 40, or about 46.7 shielded.
        maxSpeed = Car.EngineConfig.MaxSpeed - onOffroadWheels * (Car.EngineConfig.OffRoadSpeedDecrease / (Car.currentShieldActive ? 3 : 1)) +
                Car.EngineConfig.DownhillSpeedGain * dot + (Car.AI && Car.Sensors.chasing ? Car.Sensors.ChasingVelocityBonus : 0) +
                (Car.HasSpeedUp() ? Car.BonusConfig.SpeedMaxVelocityIncrease : 0);

        // A local AI car within 600 of the start gets 1.5 times the chasing bonus.
        if (Car.AI && Car.IsLocalCar())
        {
            if (Car.lengthFromStart <= 600)
            {
                maxSpeed += Car.Sensors.ChasingVelocityBonus * 1.5f;
            }
        }
        else if (Player.Multiplayer && !Car.AI && Car.RacePosition < Car_SC.Cars[Player.RemotePlayer].RacePosition
            && Car_SC.Cars[Player.RemotePlayer].EngineConfig.MaxSpeed > Car.EngineConfig.MaxSpeed)
        {
            // The human car gets 40 percent of the remote car's MaxSpeed lead: 60 against 50 adds
            // 4.
            maxSpeed += (Car_SC.Cars[Player.RemotePlayer].EngineConfig.MaxSpeed - Car.EngineConfig.MaxSpeed) * 0.4f;
        }

        // Inside FixedUpdate Time.deltaTime is the fixed step, so with 0.02 the cap closes 4
        // percent of the gap per step; it starts at 0, so the cap rises gradually from zero.
        currentMaxSpeed = Mathf.Lerp(currentMaxSpeed, maxSpeed, Time.deltaTime * 2);
        v3 = Vector3.ClampMagnitude(v3, currentMaxSpeed);
        Car._rigidbody.velocity = v3;
        // dot is reused as the speed ratio fed to GetPower below.
        dot = Car._rigidbody.velocity.magnitude / Car.EngineConfig.MaxSpeed;

        if (grounded)
        {

            if (Car_T.up.y >= 0.4f)
            {
                // Downforce grows with speed; an active shield adds a flat 20000.
                lift = v3.magnitude * (Car.EngineConfig.AeroLift + (Car.HasSpeedUp() ? Car.BonusConfig.SpeedAeroLiftIncrease : 0));
                if (Car.currentShieldActive) lift += 20000.0f;
                Car._rigidbody.AddForce(Car_T.up * -lift);
            }
        }


        Velocity = v3.magnitude;

        if (Car.IsFollowedByCamera())
            Achievements.CheckMaxSpeed(Velocity);

        maxVelocity = Mathf.Max(maxVelocity, Velocity);

        float steeringLimitation = 0;
        if (!Car.AI)
        {
            // Human steering narrows with speed: SteeringLimitation 10 at half MaxSpeed gives 5,
            // so MaxSteering 30 becomes ±25.
            steeringLimitation = Mathf.Lerp(0, Car.SteeringLimitation, Velocity / Car.EngineConfig.MaxSpeed);
        }
        Car.steering = Mathf.Clamp(Car.steering, -Car.EngineConfig.MaxSteering + steeringLimitation, Car.EngineConfig.MaxSteering - steeringLimitation);

        FrontL.wheelCollider.steerAngle = Car.steering;
        FrontR.wheelCollider.steerAngle = Car.steering;

        if (grounded)
        {
            if (accelerationForce && Car.IsLocalCar())
            {
                // Takes the path node's pitch and roll with the car's heading, so the drive force
                // follows the road slope in the direction the car faces.
                v3 = Car.Builder.Path.Nodes[pathPosition.lastNode]._transform.rotation.eulerAngles;
                v3.y = Car._transform.rotation.eulerAngles.y;
                mat.SetTRS(Vector3.zero, Quaternion.Euler(v3), Vector3.one);
                v3 = mat.MultiplyPoint3x4(Vector3.forward);
                float a = Car.EngineConfig.Acceleration + (Car.AI && Car.Sensors.chasing ? Car.Sensors.ChasingAccelerationBonus : 0) + (Car.HasSpeedUp() ? Car.BonusConfig.SpeedAcceleration : 0);

                // Early in the race the last five AI slots by PlayerNumber get a start boost, from
                // 2200 for the last down to 800.
                if (Car.AI && Car.lengthFromStart < 600)
                {
                    if (Car.PlayerNumber == GameManager_SC.CarsNumber - 1)
                    {
                        a += 2200.0f;
                    }
                    if (Car.PlayerNumber == GameManager_SC.CarsNumber - 2)
                    {
                        a += 1700.0f;
                    }
                    if (Car.PlayerNumber == GameManager_SC.CarsNumber - 3)
                    {
                        a += 1400.0f;
                    }
                    if (Car.PlayerNumber == GameManager_SC.CarsNumber - 4)
                    {
                        a += 1100.0f;
                    }
                    if (Car.PlayerNumber == GameManager_SC.CarsNumber - 5)
                    {
                        a += 800.0f;

                    }
                }
                else if (Player.Multiplayer && !Car.AI && Car.RacePosition < Car_SC.Cars[Player.RemotePlayer].RacePosition
                    && Car_SC.Cars[Player.RemotePlayer].EngineConfig.MaxSpeed > Car.EngineConfig.MaxSpeed)
                {
                    a += 1000.0f;
                }

                if (!Car.HasSpeedUp())
                {
                    // The power curve gets the speed ratio minus the climbing term, and speed-up
                    // skips it.
                    a *= Car.EngineConfig.GetPower(dot - uphillPower);
                }
                Car._rigidbody.AddForce(v3 * a);
            }

            if (breakingTorque)
            {
                // Front brakes get Breaking times the partition and rear brakes Breaking divided
                // by it: 1000 with partition 2 gives 2000 front and 500 rear.
                FrontL.wheelCollider.brakeTorque = Car.EngineConfig.Breaking * Car.EngineConfig.BreakingPartition;
                FrontR.wheelCollider.brakeTorque = Car.EngineConfig.Breaking * Car.EngineConfig.BreakingPartition;
                RearL.wheelCollider.brakeTorque = Car.EngineConfig.Breaking / Car.EngineConfig.BreakingPartition;
                RearR.wheelCollider.brakeTorque = Car.EngineConfig.Breaking / Car.EngineConfig.BreakingPartition;
            }
            else
            {
                FrontL.wheelCollider.brakeTorque = 0;
                FrontR.wheelCollider.brakeTorque = 0;
                RearL.wheelCollider.brakeTorque = 0;
                RearR.wheelCollider.brakeTorque = 0;
            }
        }

        if (applyImpulse)
        {
            // The flag is cleared before the ghosting and kinematic returns, so a skipped impulse
            // is dropped, not retried.
            applyImpulse = false;
            if (Car.ghosting > 0) return;
            if (Car._rigidbody.isKinematic) return;

            if (obstacleHit && Car.IsFollowedByCamera())
            {
                // The Stability skill blends the slowdown toward 0.9: reduction 0.5 at Stability
                // 0.5 keeps 70 percent of velocity.
                Car._rigidbody.velocity = Car._rigidbody.velocity * Mathf.Lerp(Car.ObstacleSpeedReduction, 0.9f, Player.SaveGame.Skills.Stability);
            }
            else
            {
                Car._rigidbody.velocity = Car._rigidbody.velocity * Car.ObstacleSpeedReduction;
            }

            if (Car.IsFollowedByCamera())
                Rumbler.Play_Rumble(RoadBuilder.instance, Camera_SC.instance._cameraT, 0.2f, 0.1f * (Velocity / maxSpeed));
            obstacleHit = false;
            // The push point is one unit ahead of carPos, moved sideways by the impulse point's
            // local x.
            v3 = carPos + Car._transform.forward + Car._transform.right * Car._transform.InverseTransformPoint(impulse).x;
            // The upward impulse scales with Velocity / maxSpeed, reaching 1000 at the cap.
            Car._rigidbody.AddForceAtPosition(Vector3.up * 1000 * (Velocity / maxSpeed), v3, ForceMode.Impulse) ;
        }

    }

    private void ActivateWheels()
    {
        FrontL_T.gameObject.SetActive(true);
        FrontR_T.gameObject.SetActive(true);
        RearL_T.gameObject.SetActive(true);
        RearR_T.gameObject.SetActive(true);
    }

    /// <summary>
    /// Does nothing when Start found no child Renderer.
    /// </summary>
    public void SetRenderer(bool b)
    {
        if (_renderer)
        {
            _renderer.enabled = b;
        }
    }

    public void StopAllFXs()
    {
        FrontL.StopFXs();
        FrontR.StopFXs();
        RearL.StopFXs();
        RearR.StopFXs();
	}

    public void SetMaterials()
    {
        wheelMaterial = WheelRenderer.material;
        // Gives the wheel material a name tied to the car's PlayerNumber.
        wheelMaterial.name = "wheels_" + Car.PlayerNumber;
    }

    public void SetCustomizationMaterials()
    {
        wheelMaterial = WheelRenderer.material;
        wheelMaterial.name = "wheels";
    }

}
