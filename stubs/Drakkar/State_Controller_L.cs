// Replaces the maker's Drakkar framework: the base of a controller that caches its transform and
// the main camera, then hands on to SC_Awake.
using UnityEngine;

namespace Drakkar
{
    public class State_Controller_L : MonoBehaviour
    {
        internal Transform _transform;
        internal Camera _mainCamera;

        protected void Awake()
        {
            _transform = transform;
            _mainCamera = Camera.main;
            SC_Awake();
        }

        protected virtual void SC_Awake()
        {
        }
    }
}
