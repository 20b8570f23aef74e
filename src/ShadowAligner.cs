/*
 * Copies the reference rotation, then turns around world up by its own negative local yaw to
 * cancel that yaw.
 */
using UnityEngine;

public class ShadowAligner : MonoBehaviour {

    private Transform _transform;

   public void Align(Transform reference)
    {
        _transform = transform;
        _transform.rotation = reference.rotation;
        _transform.Rotate(Vector3.up, -_transform.localRotation.eulerAngles.y, Space.World);
    }
}
