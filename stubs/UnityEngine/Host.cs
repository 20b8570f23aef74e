// Stand-in of the Unity engine: the host's frame loop, time, input and log. Run(frames) is the
// stand-in's own call; the rest is the engine's API.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        internal static string screenshot;

        /// <summary>
        /// Runs frames with a fixed step: Start once, then FixedUpdate, the physics step, Update,
        /// coroutines and LateUpdate, for behaviours enabled and active in the hierarchy.
        /// </summary>
        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Each(b =>
                {
                    b.started = true;
                    b.Send("Start");
                }, false);
                Each(b => b.Send("FixedUpdate"));
                foreach (GameObject g in GameObject.all.ToArray())
                {
                    if (g.activeInHierarchy)
                    {
                        (g.GetComponent(typeof(Rigidbody)) as Rigidbody)?.Step(Time.fixedDeltaTime);
                    }
                }
                Each(b => b.Send("Update"));
                Each(b => b.StepCoroutines());
                Each(b => b.Send("LateUpdate"));
                Input.EndFrame();
            }
        }

        static void Each(Action<MonoBehaviour> message, bool started = true)
        {
            foreach (GameObject g in GameObject.all.ToArray())
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour b && b.isActiveAndEnabled && b.started == started)
                    {
                        message(b);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is rendered: the shot is only recorded.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize) => screenshot = filename + " x" + superSize;
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime => fixedDeltaTime;
    }

    public enum KeyCode { A, D, S, UpArrow, DownArrow, LeftArrow, RightArrow }

    public static class Input
    {
        public static Vector3 acceleration;
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>
        /// What the device reports: a key pressed is down for the next frame and held until released.
        /// </summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
            {
                down.Add(key);
            }
            if (!pressed)
            {
                held.Remove(key);
            }
        }

        internal static void EndFrame() => down.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
