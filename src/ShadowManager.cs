/*
 * Also in edit mode, Awake publishes this camera's projection times world-to-camera matrix as
 * global shader matrix _shadow, then disables the camera.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShadowManager : MonoBehaviour {

    Camera cam;
    void Awake()
    {
        cam = camera;
        Shader.SetGlobalMatrix("_shadow", cam.projectionMatrix * cam.worldToCameraMatrix);
        cam.enabled = false;
    }
}
