// Replaces the maker's Drakkar framework: spawning effects, shaking a transform, sounds.
using System.Collections;
using UnityEngine;

namespace Drakkar
{
    public class D_MainSpawner : MonoBehaviour
    {
        public static D_MainSpawner instance;
        // The last spawned object's transform.
        internal Transform tr;

        void Awake()
        {
            instance = this;
        }

        public static void spawn(GameObject go)
        {
            instance.tr = (Instantiate(go, Vector3.zero, Quaternion.identity) as GameObject).transform;
        }
    }

    public static class Rumbler
    {
        /// <summary>
        /// Shakes the transform by up to amount for time seconds, run on the given behaviour.
        /// </summary>
        public static void Play_Rumble(MonoBehaviour runner, Transform t, float time, float amount)
        {
            runner.StartCoroutine(Rumble(t, time, amount));
        }

        static IEnumerator Rumble(Transform t, float time, float amount)
        {
            Vector3 rest = t.localPosition;
            for (; time > 0; time -= Time.deltaTime)
            {
                t.localPosition = rest + new Vector3(Random.Range(-amount, amount), Random.Range(-amount, amount), 0);
                yield return null;
            }
            t.localPosition = rest;
        }
    }

    public class SoundFX : MonoBehaviour
    {
        internal bool playing;

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
