using UnityEngine;

/// <summary>
/// A missile's head, on layer 15: it blows up where it is told.
/// </summary>
public class MissileHead : MonoBehaviour
{
    public void Detonate(Transform target)
    {
        transform.position = target.position;
        gameObject.SetActive(false);
    }
}
