/// <summary>
/// The players' numbers and the save game's data.
/// </summary>
public class Player
{
    public static int LocalPlayer;
    /// <summary>
    /// The player number that Car_SC.IsLocalCar treats as remote in multiplayer.
    /// </summary>
    public static int RemotePlayer = 1;
    public static bool Multiplayer;
    /// <summary>
    /// Scene.Load replaces this with a fresh SaveData on each load.
    /// </summary>
    public static SaveData SaveGame = new SaveData();

    public class SaveData
    {
        public OptionsData Options = new OptionsData();
        public SkillsData Skills = new SkillsData();
        public int TotalObstacles;
    }

    public class OptionsData
    {
        public bool TiltToSteer;
    }

    public class SkillsData
    {
        public float Stability;
    }
}
