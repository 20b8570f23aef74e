/*
 * Checks the camera, shadow blob, shadow manager, shock wave, car sensors and screenshots on
 * freshly loaded scenes. Vectors are compared by distance through Near.
 */
using UnityEngine;
using Drakkar;
using Xunit;

public class SceneTests
{
    /// <summary>
    /// Two vectors match when their distance rounds to 0 at three decimals.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.Equal(0, Vector3.Distance(expected, actual), 3);

    /// <summary>
    /// With TiltToSteer on, one step at acceleration (0.5, -0.6) sets the tilt to 27 × deltaTime ×
    /// 7, and five more steps with the option off leave it there. TurnOffGUI must disable the
    /// buttons, hide the action items, stop both trackers and the minimap camera, and drop the
    /// GUI's focus.
    /// </summary>
    [Fact]
    public void CameraFollowsTheLocalPlayerTiltsWithTheDeviceAndTurnsOffTheGUI()
    {
        Scene s = Scene.Load();
        Assert.Same(s.Camera, Camera_SC.instance);
        Assert.Same(Camera.main.transform, s.Camera._cameraT);
        Assert.Equal(Player.LocalPlayer, s.Camera.FollowingPlayerNumber);
        Player.SaveGame.Options.TiltToSteer = true;
        Input.acceleration = new Vector3(0.5f, -0.6f, 0);
        s.Run(1);
        Assert.Equal(27 * Time.deltaTime * 7, s.Camera.currentTilting, 3);
        Player.SaveGame.Options.TiltToSteer = false;
        s.Run(5);
        Assert.Equal(27 * Time.deltaTime * 7, s.Camera.currentTilting, 3);

        s.Camera.TurnOffGUI();
        GameManager_SC gm = GameManager_SC.instance;
        Assert.All(new[] { gm.s_Missile, gm.s_Shield, gm.s_Camera, gm.s_Taunt, gm.s_Shock, gm.s_Pause }, e => Assert.False(e.buttonEnabled));
        Assert.All(new[] { gm.s_XButton, gm.s_YButton, gm.s_AButton, gm.s_Ammo }, e => Assert.False(e.gameObject.activeSelf));
        Assert.False(gm.s_2P_Arrow.DrivenBy.Tracker.enabled);
        Assert.False(gm.s_PistaFill.DrivenBy.Tracker.Enable);
        Assert.False(MiniMapBuilder.instance.MapCamera.enabled);
        Assert.False(D_DrakkarGUI.MainGUI.Focus);
    }

    /// <summary>
    /// With the car raised 1.4, the blob lies at y 0.05 under the car with its red set to (y - 0.05
    /// - 0.5) / 2.5. A tilted ground tilts the blob, and five more units of height hide it.
    /// </summary>
    [Fact]
    public void ShadowBlobLiesOnTheGroundTintedByHeightAndHidesWithoutGround()
    {
        Scene s = Scene.Load();
        s.Player.transform.position += Vector3.up * 1.4f;
        s.Run(1);
        Vector3 car = s.Player.transform.position;
        Near(new Vector3(car.x, 0.05f, car.z), s.Blob.transform.position);
        Assert.Equal((car.y - 0.05f - 0.5f) / 2.5f, s.Blob.GetComponent<QuadMapper>().col.r, 4);
        Assert.True(s.Blob.renderer.enabled);

        s = Scene.Load();
        s.Ground.transform.rotation = Quaternion.Euler(10, 0, 0);
        s.Run(1);
        Near(s.Ground.transform.up, s.Blob.transform.up);

        s.Player.transform.position += Vector3.up * 5;
        s.Run(1);
        Assert.False(s.Blob.renderer.enabled);
    }

    /// <summary>
    /// The published matrix maps the origin to (0, 0, -20) and forward to (0, 1, -20).
    /// </summary>
    [Fact]
    public void ShadowManagerPublishesItsViewAndTurnsItsCameraOff()
    {
        Scene s = Scene.Load();
        Matrix4x4 shadow = Shader.GetGlobalMatrix("_shadow");
        Near(new Vector3(0, 0, -20), shadow.MultiplyPoint3x4(Vector3.zero));
        Near(new Vector3(0, 1, -20), shadow.MultiplyPoint3x4(Vector3.forward));
        Assert.False(s.ShadowCamera.enabled);
    }

    /// <summary>
    /// After 26 steps the wave is at scale (13, 15, 13) and local height 2. Enabling it again
    /// resets it to (5, 15, 5), and the next step still shows that scale.
    /// </summary>
    [Fact]
    public void ShockWaveGrowsOverItsTimeAndStartsOverWhenEnabled()
    {
        Scene s = Scene.Load();
        s.Run(26);
        Near(new Vector3(13, 15, 13), s.Wave.transform.localScale);
        Assert.Equal(2, s.Wave.transform.localPosition.y, 4);
        s.Wave.gameObject.SetActive(false);
        s.Wave.gameObject.SetActive(true);
        Near(new Vector3(5, 15, 5), s.Wave.transform.localScale);
        s.Run(1);
        Near(new Vector3(5, 15, 5), s.Wave.transform.localScale);
    }

    /// <summary>
    /// Holding S over two steps gives one screenshot. With the car at (20, 30, 5), the sensors keep
    /// its yaw and roll but lose the pitch, giving (0, 30, 5).
    /// </summary>
    [Fact]
    public void SensorsStayLevelAndScreenshotsTakeOnePerPress()
    {
        Scene s = Scene.Load();
        s.Player.transform.rotation = Quaternion.Euler(20, 30, 5);
        Input.SetKey(KeyCode.S, true);
        s.Run(1);
        Assert.Equal("SHOT!.png x4", Application.screenshot);
        Application.screenshot = null;
        s.Run(1);
        Input.SetKey(KeyCode.S, false);
        Assert.Null(Application.screenshot);
        Vector3 level = s.Player.Sensors.transform.rotation.eulerAngles;
        Near(new Vector3(0, 30, 5), level);
    }
}
