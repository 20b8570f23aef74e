// Starts the race scene on the engine stand-in, drives it for a few hundred frames as the host
// would, and prints what each script did.
using System;
using System.Linq;
using UnityEngine;

class Program
{
    static void Main()
    {
        // Loading without a layout makes the road fill its chunks at random and record the result
        // into the builder's Descriptor, which the replay at the end reuses.
        Scene s = Scene.Load();
        // Tilt steering is switched on and a device tilt is set before any frame runs; holding the
        // up arrow makes the player's car accelerate on every physics step.
        Player.SaveGame.Options.TiltToSteer = true;
        Input.acceleration = new Vector3(0.5f, -0.6f, 0);
        Input.SetKey(KeyCode.UpArrow, true);
        s.Run(100);
        // A and S are held for exactly one frame, and the show wheel's steer angle and mesh
        // position are printed while both keys are still down.
        Input.SetKey(KeyCode.A, true);
        Input.SetKey(KeyCode.S, true);
        s.Run(1);
        Console.WriteLine("show wheel steer with A: " + s.ShowWheel.transform.parent.GetComponent<WheelCollider>().steerAngle + ", mesh at " + s.ShowWheel.transform.position);
        Input.SetKey(KeyCode.A, false);
        Input.SetKey(KeyCode.S, false);
        // 199 more frames bring the run to 300 frames in all.
        s.Run(199);

        RoadBuilder b = s.Builder;
        Console.WriteLine($"road: {b.chunks.Count} chunks, path {b.Path.Nodes.Count} nodes over {b.Path.Length:F1}");
        foreach (RoadChunk c in b.chunks)
        {
            // Obstacles count as hit once they are no longer active; Items[0] is the chunk's first
            // note.
            Console.WriteLine($"  {c.name} at {c.transform.position}: {c.PropsList.Count} props, {c.ObstaclesList.Count} obstacles ({c.ObstaclesList.Count(o => !o.activeSelf)} hit), bonuses {string.Join(" ", c.BonusList.Select(o => o.name))}, items shown {c.Items[0].activeSelf}");
        }
        // The Descriptor holds one entry per anchor, so these counts include empty anchors as well
        // as placed props.
        TrackDescriptor d = b.Descriptor;
        Console.WriteLine($"recorded layout: outer {d.OuterProps.Length}, middle {d.MiddleProps.Length}, inner {d.InnerProps.Length}, track {d.TrackProps.Length}, obstacles {d.Obstacles.Length}");
        foreach (Car_SC car in new[] { s.Player, s.AI })
        {
            WheelsManager w = car.WheelSet;
            Console.WriteLine($"{car.name}: speed {w.Velocity:F1} (max {w.maxVelocity:F1}), at {car.transform.position}, path {w.normalizedPathPosition:F2}, {car.lengthFromStart:F1} from start, {w.distanceFromPath:F2} off the path, race position {car.RacePosition}, obstacles hit {car.obstaclesHit}, steering {car.steering:F1}");
            Console.WriteLine($"  pivots {w.FrontL.Pivot.localPosition} {w.RearR.Pivot.localPosition}, skids playing {w.RearL.SkidFX.isPlaying}, skid sound {car.SkidSound.playing}, wheel material {w.wheelMaterial.name}");
        }
        Console.WriteLine("save game obstacles: " + Player.SaveGame.TotalObstacles + ", max speed achievement: " + Achievements.MaxSpeedUnlocked);
        Console.WriteLine("camera tilting " + s.Camera.currentTilting.ToString("F2") + ", camera at " + s.Camera._cameraT.position);
        Console.WriteLine($"shadow blob at {s.Blob.transform.position}, shown {s.Blob.renderer.enabled}, colour {s.Blob.GetComponent<Drakkar.QuadMapper>().col}");
        Console.WriteLine("shadow matrix maps the origin to " + Shader.GetGlobalMatrix("_shadow").MultiplyPoint3x4(Vector3.zero) + ", shadow camera on " + s.ShadowCamera.enabled);
        Console.WriteLine($"shock wave scale {s.Wave.transform.localScale}, height {s.Wave.transform.localPosition.y:F2}");
        Console.WriteLine("screenshot: " + Application.screenshot);
        // These states are printed after TurnOffGUI so its effect on them shows.
        s.Camera.TurnOffGUI();
        Console.WriteLine($"GUI off: focus {Drakkar.D_DrakkarGUI.MainGUI.Focus}, missile button {GameManager_SC.instance.s_Missile.buttonEnabled}, X shown {GameManager_SC.instance.s_XButton.gameObject.activeSelf}, map camera {MiniMapBuilder.instance.MapCamera.enabled}");

        // Loading again clears every object and resets the save game and achievements, then hands
        // the road the recorded Descriptor so it replays the layout instead of rolling new props.
        Scene replay = Scene.Load(d);
        // One frame runs the builder's Start, which lays and fills the whole road in a single
        // pass.
        replay.Run(1);
        // Chunks are paired in order and their prop names compared in sequence; Zip stops at the
        // shorter list, so an extra chunk on either side goes uncompared.
        bool same = b.chunks.Zip(replay.Builder.chunks, (x, y) => x.PropsList.Select(p => p.name).SequenceEqual(y.PropsList.Select(p => p.name))).All(x => x);
        Console.WriteLine($"replayed layout: {replay.Builder.chunks.Sum(c => c.PropsList.Count)} props, same props in the same order on every chunk {same}, static batch {replay.Builder.staticBatch.Count} objects ({replay.Builder.staticBatchCount} vertices counted)");
    }
}
