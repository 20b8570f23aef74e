using UnityEngine;

/// <summary>
/// Spins, steers and positions a wheel mesh whose parent holds the WheelCollider.
/// </summary>
public class WheelGFX : MonoBehaviour
{
    public bool Steering;
    WheelCollider wheelCollider;
    private Transform _transform;
    WheelHit hit;
    float spin;

    void Awake()
    {
        _transform = transform;
    }

    void OnEnable()
    {
        SetUp();
    }

    private void SetUp()
    {
        wheelCollider = transform.parent.GetComponent(typeof(WheelCollider)) as WheelCollider;
        _transform = transform;
        _transform.localPosition = Vector3.zero;
    }

    void LateUpdate()
    {
        // When Steering is set, this writes the parent collider's steer angle every frame: -10, 10
        // or 0.
        if (Steering)
            if (Input.GetKey(KeyCode.A))
            {
                wheelCollider.steerAngle = -10;
            }
            else if (Input.GetKey(KeyCode.D))
            {
                wheelCollider.steerAngle = 10;
            }
            else
            {
                wheelCollider.steerAngle = 0;
            }

        // rpm * 6 is degrees per second. The spin is kept here, as an Euler readback of x stops at 90.
        spin = (spin + wheelCollider.rpm * 6 * Time.deltaTime) % 360;
        // Takes the accumulated spin on x, steering on y, and pins z at 90 degrees.
        _transform.localRotation = Quaternion.Euler(spin, wheelCollider.steerAngle, 90f);
        if (wheelCollider.GetGroundHit(out hit))
        {
            // Measured on the world y axis rather than in the collider's local frame.
            float magn = wheelCollider.transform.position.y - hit.point.y - wheelCollider.radius;
            _transform.position = wheelCollider.transform.position + magn * Vector3.down;
        }
        else
        {
            _transform.position = wheelCollider.transform.position + Vector3.down * wheelCollider.suspensionDistance;
        }

    }
}
