/*
 * Poses a wheel's visual pivot and graphics from the WheelCollider on the same object at each
 * physics step, and switches its skid and offroad particle systems on request. Awake saves the
 * pivot's rest local position before SetUp zeroes it, and FixedUpdate lowers the pivot from that
 * saved rest by the suspension drop. Each particle method checks first that its system is
 * assigned.
 */
using UnityEngine;

public class Wheel : MonoBehaviour
{
    public Transform Pivot;
    public Transform WheelGfx;
    public ParticleSystem SkidFX;
    public ParticleSystem OffroadFX;
    internal WheelCollider wheelCollider;
    private Transform _transform;
    WheelHit hit;
    Vector3 v3;
    Vector3 pivotLocalPosition;
    GameObject SkidFXGO;
    GameObject OffroadFXGO;

    void Awake()
    {
        _transform = transform;
        pivotLocalPosition = Pivot.localPosition;

        if (SkidFX != null)
            SkidFXGO = SkidFX.gameObject;

        if (OffroadFX != null)
            OffroadFXGO = OffroadFX.gameObject;

        SetUp();
    }

    void OnEnable()
    {
        SetUp();
    }

    private void SetUp()
    {
        wheelCollider = GetComponent(typeof(WheelCollider)) as WheelCollider;
        _transform = transform;
        Pivot.localPosition = Vector3.zero;
    }

    void FixedUpdate()
    {
        // rpm * 6 turns revolutions per minute into degrees per second, so 100 rpm spins 600
        // degrees a second.
        WheelGfx.Rotate(wheelCollider.rpm * 6 * Time.deltaTime, 0, 0, Space.Self);
        Pivot.localRotation = Quaternion.Euler(0, wheelCollider.steerAngle, 0);
        if (wheelCollider.GetGroundHit(out hit))
        {
            v3 = _transform.InverseTransformPoint(hit.point);
            // Depth of the hit point below the wheel, minus the radius, is the suspension drop,
            // kept within 0 to suspensionDistance: a hit 0.6 below with radius 0.4 gives 0.2.
            var magn = Mathf.Clamp(-v3.y - wheelCollider.radius, 0, wheelCollider.suspensionDistance);
            Pivot.localPosition = Vector3.down * magn + pivotLocalPosition;
        }
        else
        {
            // With no ground contact the pivot hangs at full suspension extension.
            Pivot.localPosition = pivotLocalPosition + Vector3.down * wheelCollider.suspensionDistance;
        }
    }

    public void PlayOffroad()
    {
        if (!OffroadFX)
            return;

        OffroadFX.emissionRate = 3;
        OffroadFXGO.SetActive(true);
        if (!OffroadFX.isPlaying)
            OffroadFX.Play(true);
    }


    public void PlaySkids(bool force)
    {
        if (!SkidFX)
            return;

        SkidFX.emissionRate = 3;
        if (force)
            SkidFX.emissionRate = 30;

        SkidFXGO.SetActive(true);
        // A forced skid restarts the system even while it is playing.
        if (!SkidFX.isPlaying||force)
            SkidFX.Play(true);
    }
	

    public void StopOffroad()
    {
        if (!OffroadFX)
            return;

        OffroadFX.emissionRate = 0;
    }

    public void StopSkids()
    {
        if (!SkidFX)
            return;

        SkidFX.emissionRate = 0;
    }

    public void StopFXs()
    {
        if (OffroadFX)
        {
            OffroadFX.Stop();
            OffroadFX.emissionRate = 0;
        }
        if (SkidFX)
        {
            SkidFX.Stop();
            SkidFX.emissionRate = 0;
        }
	}

    /// <summary>
    /// Deactivates a system only after its particles have died, so the zero emission set by the
    /// Stop methods lets live particles fade first.
    /// </summary>
    public void TurnOffParticles()
    {
        if (SkidFX && SkidFX.particleCount <= 0)
        {
            SkidFXGO.SetActive(false);
        }
        if (OffroadFX && OffroadFX.particleCount <= 0)
        {
            OffroadFXGO.SetActive(false);
        }
    }
}
