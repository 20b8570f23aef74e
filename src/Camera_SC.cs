/*
 * Holds the camera's follow settings and exposes the camera controller through the static instance
 * set in SC_Awake. TurnOffGUI switches off the HUD buttons, the arrow and track trackers, the
 * minimap camera and main GUI focus in one call. HandleTilting turns the accelerometer reading
 * into a smoothed roll angle when tilt-to-steer is on. It leaves that angle in currentTilting and
 * oldRotZ for other code to read.
 */
using UnityEngine;
using Drakkar;

public class Camera_SC : State_Controller_L
{
	public static bool FPView;
    public static bool AdvancedView;
	[Range(0,1)]
	public float followRange = .5f;
	public float FollowHeight=3, FollowDistance = 4, FollowAngle=15, FollowSide;
	public Transform car, CameraHolder, SubHolder;
	public ParticleSystem SpeedFX;
    public AnimationCurve SmoothGUI;
	public SoundFX Music;

    internal PathPosition pathPos;
	internal DrakkarPath path;
	internal Vector3 pos;
	internal Transform _cameraT,_fxT;
	public const float TILT_ROTATION = 90; //gradi-secondo massimi di rotazione verso sinistra dell'orizzonte
	
	public static Camera_SC instance = null;
	internal int FollowingPlayerNumber;
	
	internal Camera cam;
	
	protected override void SC_Awake ()
	{
		// Other scripts reach this controller through instance, so it holds whichever Camera_SC
		// ran SC_Awake last.
		instance = this;
		_cameraT = _mainCamera.transform;
		FollowingPlayerNumber = Player.LocalPlayer;
	}


	public void TurnOffGUI()
	{
		GameManager_SC.instance.s_Missile.SetEnableButton(false);
		GameManager_SC.instance.s_Shield.SetEnableButton(false);
		GameManager_SC.instance.s_Camera.SetEnableButton(false);
		GameManager_SC.instance.s_Taunt.SetEnableButton(false);

        GameManager_SC.instance.s_XButton.SetEnable(false);
        GameManager_SC.instance.s_YButton.SetEnable(false);
        GameManager_SC.instance.s_AButton.SetEnable(false);
        GameManager_SC.instance.s_Shock.SetEnableButton(false);
        GameManager_SC.instance.s_2P_Arrow.DrivenBy.Tracker.enabled = false;
        GameManager_SC.instance.s_PistaFill.DrivenBy.Tracker.Enable=false;
        GameManager_SC.instance.s_Pause.SetEnableButton(false);
        GameManager_SC.instance.s_Ammo.SetEnable(false);
        MiniMapBuilder.instance.MapCamera.enabled=false;

		D_DrakkarGUI.MainGUI.Focus = false;
	}
	
	//chiamata da macchina viva2 quando la macchina è followedbycamera per rotazione orizzontale graduale
	internal float oldRotZ, rotz;
	internal float currentTilting;
	
	Vector3 v3;
	public void HandleTilting()
    {
        // With tilt-to-steer off, only rotz is reset to 0, while currentTilting and oldRotZ keep
        // their last values.
        rotz = 0;
        if(Player.SaveGame.Options.TiltToSteer)
        {
		    v3 = DrakkarInput.GetAcceleration(0);
            // Roll is sideways tilt scaled to at most TILT_ROTATION degrees, weighted by how far y
            // points down. Example: x 0.5 and y -1 give 0.5*90*1 = 45, while any y of 0 or above
            // gives 0.
            rotz = v3.x * TILT_ROTATION * Mathf.Clamp01(-v3.y);
            // Eases toward the target instead of jumping. At 60 fps the factor is 7/60, about
            // 0.117, so going from 0 toward 45 yields about 5.25 on the first frame.
            rotz = Mathf.Lerp(oldRotZ, rotz, Time.deltaTime * 7);
            currentTilting = rotz;
		    oldRotZ = rotz;
        }
	}
}
