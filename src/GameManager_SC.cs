using UnityEngine;
using Drakkar;

/// <summary>
/// The race's HUD elements and its number of cars.
/// </summary>
public class GameManager_SC : MonoBehaviour
{
    public static GameManager_SC instance;
    public static int CarsNumber;
    public D_HudElement s_Missile, s_Shield, s_Camera, s_Taunt, s_XButton, s_YButton, s_AButton, s_Shock;
    public D_HudElement s_2P_Arrow, s_PistaFill, s_Pause, s_Ammo;

    void Awake()
    {
        instance = this;
        Car_SC.Cars = new Car_SC[CarsNumber];
    }
}
