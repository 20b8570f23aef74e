// Replaces the maker's Drakkar framework: data conversions, the log and the device's input.
using UnityEngine;

namespace Drakkar
{
    public static class DataTypes
    {
        public static float ByteToFloat(byte b, float min, float max) => min + b / 255f * (max - min);
        public static byte FloatToByte(float f, float min, float max) => (byte)Mathf.Round((f - min) / (max - min) * 255);
    }

    public static class DDebug
    {
        public static void Log(string message) => Debug.Log(message);
    }

    public static class DrakkarInput
    {
        public static Vector3 GetAcceleration(int device) => Input.acceleration;
    }
}
