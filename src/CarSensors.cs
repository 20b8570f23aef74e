using UnityEngine;

/// <summary>
/// What the car's sensors see: chasing while another car is ahead within Range.
/// </summary>
public class CarSensors : MonoBehaviour
{
    public float Range = 20;
    public float ChasingGripBonus, ChasingVelocityBonus, ChasingAccelerationBonus;
    internal bool chasing;
    Transform _transform;

    void Awake()
    {
        _transform = transform;
    }

    void Update()
    {
        chasing = false;
        foreach (Car_SC car in Car_SC.Cars)
        {
            if (car != null && car.Sensors != this)
            {
                Vector3 v = _transform.InverseTransformPoint(car._transform.position);
                chasing |= v.z > 0 && v.magnitude < Range;
            }
        }
    }
}
