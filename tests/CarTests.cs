/*
 * Each test loads a fresh Scene, runs it for a set number of steps and checks the cars' physics,
 * input handling, obstacle hits and effects through their public fields. Road() gives a scene with
 * ObstacleChance set to 0, so those tests drive with no obstacle in the way. Keys are held with
 * Input.SetKey around Run calls and released right after. Speeds are read through Velocity and
 * compared with values traced from the step length and the tuning numbers each test sets.
 */
using UnityEngine;
using Drakkar;
using Xunit;

public class CarTests
{
    /// <summary>
    /// Reads the velocity straight off the car's rigidbody, so the value is whatever the last step
    /// left there.
    /// </summary>
    static Vector3 Velocity(Car_SC car) => car._rigidbody.velocity;

    /// <summary>
    /// Builds a scene with no obstacles on the road; the chance is set before any Run, so the road
    /// is built with it.
    /// </summary>
    static Scene Road()
    {
        Scene s = Scene.Load();
        s.Builder.ObstacleChance = 0;
        return s;
    }

    /// <summary>
    /// Two steps let both cars settle before the wheel set links, the car list order and the centre
    /// of mass are checked; by then the AI already steers negative, towards the path. Holding
    /// UpArrow for 150 steps must then bring every car into a speed of 5 to 30, with the centre of
    /// mass unchanged.
    /// </summary>
    [Fact]
    public void CarsDriveTheRoadFromKeysOrTowardsThePathAndKeepTheirPlace()
    {
        Scene s = Road();
        s.Run(2);
        Assert.Same(s.Player, s.Player.WheelSet.Car);
        Assert.Same(s.Player.transform, s.Player.WheelSet.Car_T);
        Assert.Equal(new[] { s.Player, s.AI }, Car_SC.Cars);
        Assert.Equal(new Vector3(0, -0.3f, -0.1f), s.Player._rigidbody.centerOfMass);
        Assert.Equal("wheels_1", s.AI.WheelSet.wheelMaterial.name);
        Assert.True(s.AI.steering < 0);
        Input.SetKey(KeyCode.UpArrow, true);
        s.Run(150);
        Input.SetKey(KeyCode.UpArrow, false);
        Assert.Equal(new Vector3(0, -0.3f, -0.1f), s.Player._rigidbody.centerOfMass);
        foreach (Car_SC car in Car_SC.Cars)
        {
            Assert.InRange(car.WheelSet.Velocity, 5, 30);
            // lengthFromStart may trail the car's z by up to one unit but never lead it.
            Assert.InRange(car.lengthFromStart - car.transform.position.z, -1, 0);
            // Normalized path position must match z / 175 to two decimals: a car at z = 87.5 reads
            // 0.5.
            Assert.Equal(car.transform.position.z / 175, car.WheelSet.normalizedPathPosition, 2);
        }
        Assert.Equal(0, s.Player.transform.position.x, 3);
        Assert.InRange(s.AI.WheelSet.distanceFromPath, 0, 0.5f);
        // Whichever car has gone further along the road must be first and the other second.
        Car_SC ahead = s.Player.lengthFromStart > s.AI.lengthFromStart ? s.Player : s.AI;
        Assert.Equal(1, ahead.RacePosition);
        Assert.Equal(2, (ahead == s.Player ? s.AI : s.Player).RacePosition);
    }

    /// <summary>
    /// The followed car gets speed from 60 steps of UpArrow, then the trigger message is sent by
    /// hand. The save data sits one obstacle short of ObstaclesGoal, so this single hit must unlock
    /// the achievement. Expected: the obstacle is deactivated and a Sparks clone is placed two
    /// units from it towards the camera. On the next step the car keeps 75% of its z speed, gains
    /// upward velocity, shakes the camera, skids at emission 30 with sound. Sixty more steps put
    /// the camera back at rest and clear skidTime.
    /// </summary>
    [Fact]
    public void ObstacleHitCutsTheFollowedCarsSpeedPushesItUpAndShakesTheCamera()
    {
        Scene s = Scene.Load();
        Player.SaveGame.Skills.Stability = 0.5f;
        Player.SaveGame.TotalObstacles = Achievements.ObstaclesGoal - 1;
        Input.SetKey(KeyCode.UpArrow, true);
        s.Run(60);
        Input.SetKey(KeyCode.UpArrow, false);
        GameObject obstacle = s.Builder.chunks[0].ObstaclesList[0];
        float speed = Velocity(s.Player).z;
        // Rest position is taken before the hit, so both the shake and its end can be compared
        // with it.
        Vector3 rest = s.Camera._cameraT.localPosition;
        obstacle.SendMessage("OnTriggerEnter", s.Player.GetComponent<Collider>());
        Assert.False(obstacle.activeSelf);
        Assert.Equal(1, s.Player.obstaclesHit);
        Assert.True(Achievements.ObstaclesUnlocked);
        Assert.Equal("Sparks(Clone)", D_MainSpawner.instance.tr.name);
        Assert.Equal(obstacle.transform.position + s.Camera.transform.forward * 2, D_MainSpawner.instance.tr.position);
        s.Run(1);
        // A car at 20 before the hit must read 15 one step later.
        Assert.Equal(speed * 0.75f, Velocity(s.Player).z, 3);
        Assert.True(Velocity(s.Player).y > 0);
        Assert.NotEqual(rest, s.Camera._cameraT.localPosition);
        Assert.Equal(30, s.Player.WheelSet.RearL.SkidFX.emissionRate);
        Assert.True(s.Player.SkidSound.playing);
        s.Run(60);
        Assert.Equal(rest, s.Camera._cameraT.localPosition);
        Assert.Equal(0, s.Player.WheelSet.skidTime);
    }

    /// <summary>
    /// Three obstacles from the first three chunks are each hit in a different way. With a shield
    /// on, the player gets no impulse, yet the hit still counts and the obstacle goes away. A
    /// ghosting AI at rest is flagged for an impulse that the next step clears, leaves it falling,
    /// and the saved total stays at 1. A collider on layer 15 with a MissileHead is disabled and
    /// moved onto the obstacle, which is disabled too.
    /// </summary>
    [Fact]
    public void ShieldGhostingAndMissilesChangeWhatAnObstacleDoes()
    {
        Scene s = Scene.Load();
        s.Run(2);
        GameObject[] obstacles = { s.Builder.chunks[0].ObstaclesList[0], s.Builder.chunks[1].ObstaclesList[0], s.Builder.chunks[2].ObstaclesList[0] };
        s.Player.currentShieldActive = true;
        obstacles[0].SendMessage("OnTriggerEnter", s.Player.GetComponent<Collider>());
        Assert.False(s.Player.WheelSet.applyImpulse);
        Assert.Equal(1, Player.SaveGame.TotalObstacles);
        Assert.False(obstacles[0].activeSelf);

        s.AI.ghosting = 1;
        s.AI._rigidbody.velocity = Vector3.zero;
        obstacles[1].SendMessage("OnTriggerEnter", s.AI.GetComponent<Collider>());
        Assert.True(s.AI.WheelSet.applyImpulse);
        s.Run(1);
        Assert.False(s.AI.WheelSet.applyImpulse);
        Assert.True(Velocity(s.AI).y < 0);
        Assert.Equal(1, Player.SaveGame.TotalObstacles);

        GameObject missile = new GameObject("Missile");
        missile.layer = 15;
        missile.AddComponent<MissileHead>();
        obstacles[2].SendMessage("OnTriggerEnter", missile.AddComponent<Collider>());
        Assert.False(missile.activeSelf);
        Assert.Equal(obstacles[2].transform.position, missile.transform.position);
        Assert.False(obstacles[2].activeSelf);
    }

    [Fact]
    public void SpeedCapLosesOffRoadSpeedAThirdAsMuchWithAShield()
    {
        // The cap eases from 0 by 4% of its target in the first step.
        foreach (bool shield in new[] { false, true })
        {
            Scene s = Road();
            // Putting the ground on the off-road layer is all that sends the car off road.
            s.Ground.layer = WheelsManager.OffroadLayer;
            s.Player.currentShieldActive = shield;
            s.Player._rigidbody.velocity = new Vector3(0, 0, 50);
            s.Run(1);
            // From a target of 30, off road takes 4 × 6 without a shield and 4 × 2 with one, so
            // the targets are 6 and 22. One step from 50 then leaves 0.24 and 0.88.
            Assert.Equal(0.04f * (shield ? 30 - 4 * 2 : 30 - 4 * 6), Velocity(s.Player).z, 4);
            Assert.True(s.Player.OffroadSound.playing);
        }
    }

    /// <summary>
    /// After 100 steps of up and right, one step of DownArrow must set 3000 brake torque on each
    /// front wheel and 750 on each rear one. Steering is 25 degrees narrowed by 10 over a speed of
    /// 30: at speed 15 it is 20, and the front left collider takes the same angle.
    /// </summary>
    [Fact]
    public void BrakesSplitByPartitionAndSteeringNarrowsWithSpeed()
    {
        Scene s = Road();
        Input.SetKey(KeyCode.UpArrow, true);
        Input.SetKey(KeyCode.RightArrow, true);
        s.Run(100);
        Input.SetKey(KeyCode.UpArrow, false);
        Input.SetKey(KeyCode.DownArrow, true);
        s.Run(1);
        Input.SetKey(KeyCode.DownArrow, false);
        Input.SetKey(KeyCode.RightArrow, false);
        WheelsManager w = s.Player.WheelSet;
        Assert.Equal(new[] { 3000f, 3000, 750, 750 }, new[] { w.FrontL.wheelCollider.brakeTorque, w.FrontR.wheelCollider.brakeTorque, w.RearL.wheelCollider.brakeTorque, w.RearR.wheelCollider.brakeTorque });
        Assert.InRange(w.Velocity, 5, 30);
        Assert.Equal(25 - 10 * w.Velocity / 30, s.Player.steering, 3);
        Assert.Equal(s.Player.steering, w.FrontL.wheelCollider.steerAngle);
    }

    [Fact]
    public void AntiRollPushesOneSideDownAndTheOtherUpOnBothAxles()
    {
        Scene s = Road();
        s.Player.EngineConfig.AeroLift = 0;
        // Lifting the body and both left wheels by 0.05 gives each axle the same left-right
        // difference, with aero lift off and Velocity set to 10.
        s.Player.transform.position += Vector3.up * 0.05f;
        s.Player.WheelSet.FrontL.transform.localPosition += Vector3.up * 0.05f;
        s.Player.WheelSet.RearL.transform.localPosition += Vector3.up * 0.05f;
        s.Player.WheelSet.Velocity = 10;
        s.Run(1);
        // Only gravity is left: the pairs' forces cancel.
        Assert.Equal(-9.81f * Time.fixedDeltaTime, Velocity(s.Player).y, 5);
    }

    /// <summary>
    /// The boost depends on CarsNumber: 2200 with 2 cars, 800 with 6 and none with 7. After one
    /// step the AI's z speed is (8000 + boost) / 1000 times the step, for example 10.2 ×
    /// fixedDeltaTime with 2 cars.
    /// </summary>
    [Fact]
    public void StartBoostGoesByGridSlot()
    {
        foreach ((int cars, float boost) in new[] { (2, 2200f), (6, 800f), (7, 0f) })
        {
            Scene s = Road();
            GameManager_SC.CarsNumber = cars;
            s.Run(1);
            Assert.Equal((8000 + boost) / 1000 * Time.fixedDeltaTime, Velocity(s.AI).z, 4);
        }
    }

    /// <summary>
    /// Both cars are capped at 60. Putting the AI at 45 leaves the achievement locked, while the
    /// followed player at 45 unlocks it.
    /// </summary>
    [Fact]
    public void TheFollowedCarUnlocksTheSpeedAchievement()
    {
        Scene s = Road();
        s.Player.EngineConfig.MaxSpeed = s.AI.EngineConfig.MaxSpeed = 60;
        s.Run(100);
        s.AI._rigidbody.velocity = new Vector3(0, 0, 45);
        s.Run(1);
        Assert.False(Achievements.MaxSpeedUnlocked);
        s.Player._rigidbody.velocity = new Vector3(0, 0, 45);
        s.Run(1);
        Assert.True(Achievements.MaxSpeedUnlocked);
    }

    /// <summary>
    /// Raising the car by 0.1 drops the rear left pivot to -0.1. One step at rpm 100 turns the
    /// wheel mesh 12 degrees, and a sideways slip of 3 plays the skid at emission 3, which falls to
    /// 0 with the effect hidden once the slip is gone. Five units up, the pivot stops at -0.2.
    /// </summary>
    [Fact]
    public void WheelsFollowTheGroundSpinAndPlayTheirEffects()
    {
        Scene s = Road();
        WheelsManager set = s.Player.WheelSet;
        s.Player.transform.position += Vector3.up * 0.1f;
        set.RearL.wheelCollider.rpm = 100;
        set.RearL.wheelCollider.sidewaysSlip = 3;
        s.Run(1);
        Assert.Equal(-0.1f, set.RearL.Pivot.localPosition.y, 4);
        Assert.Equal(12, set.RearL.WheelGfx.localRotation.eulerAngles.x, 3);
        Assert.True(set.RearL.SkidFX.isPlaying);
        Assert.Equal(3, set.RearL.SkidFX.emissionRate);
        set.RearL.wheelCollider.sidewaysSlip = 0;
        s.Run(1);
        Assert.Equal(0, set.RearL.SkidFX.emissionRate);
        Assert.False(set.RearL.SkidFX.gameObject.activeSelf);
        set.StopAllFXs();
        Assert.False(set.RearL.SkidFX.isPlaying);
        set.SetRenderer(false);
        Assert.False(set.WheelRenderer.enabled);
        set.SetCustomizationMaterials();
        Assert.Equal("wheels", set.WheelRenderer.material.name);
        s.Player.transform.position += Vector3.up * 5;
        s.Run(1);
        Assert.Equal(-0.2f, set.RearL.Pivot.localPosition.y, 4);

        // Holding D steers the shown wheel's collider 10 degrees with its mesh at height 0.35. Two
        // steps at rpm 500 turn the mesh until its forward z is -0.5.
        WheelGFX mesh = s.ShowWheel;
        Input.SetKey(KeyCode.D, true);
        s.Run(1);
        Input.SetKey(KeyCode.D, false);
        Assert.Equal(10, mesh.transform.parent.GetComponent<WheelCollider>().steerAngle);
        Assert.Equal(0.35f, mesh.transform.position.y, 4);
        mesh.transform.parent.GetComponent<WheelCollider>().rpm = 500;
        s.Run(2);
        Assert.Equal(-0.5f, (mesh.transform.localRotation * Vector3.forward).z, 3);
    }
}
