/// <summary>
/// Each achievement unlocks once, when its goal is reached.
/// </summary>
public static class Achievements
{
    public const float MaxSpeedGoal = 40;
    public const int ObstaclesGoal = 100;
    internal static bool MaxSpeedUnlocked, ObstaclesUnlocked;

    public static void CheckMaxSpeed(float speed)
    {
        MaxSpeedUnlocked |= speed >= MaxSpeedGoal;
    }

    public static void CheckObstacles()
    {
        ObstaclesUnlocked |= Player.SaveGame.TotalObstacles >= ObstaclesGoal;
    }
}
