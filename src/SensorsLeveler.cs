/*
 * Each LateUpdate zeroes the pitch of this object's world rotation while keeping its yaw and roll,
 * after other movement has run.
 */
using UnityEngine;

public class SensorsLeveler : MonoBehaviour 
{
    Transform _transform;
    Vector3 v3;
    void Awake()
    {
        _transform = transform;
    }
    void LateUpdate()
    {
        v3 = _transform.rotation.eulerAngles;
        v3.x = 0;
        _transform.rotation = Quaternion.Euler(v3);
    }
}
