/*
 * A trigger on an obstacle. A car on layer 10 without a shield gets an impulse from the obstacle's
 * position and a "hit" message, and hits by the camera-followed human car count toward saved stats
 * and achievements. A missile on layer 15 detonates against it. Whatever entered, Explode then
 * spawns the optional collision effect and deactivates the obstacle.
 */
using UnityEngine;

public class RoadObstacle : RoadProp
{
    public GameObject CollisionFX;
    internal Transform _transform, tr;
    Car_SC car;
    Vector3 v;
    int lay;
    private void Awake()
    {
        _transform = transform;
    }
    void OnTriggerEnter(Collider coll)
    {
        lay = coll.gameObject.layer;
        switch(lay)
        {
            case 10:
                {
                    car = coll.GetComponent(typeof(Car_SC)) as Car_SC;
                    if (!car.HasShield())
                    {
                        car.WheelSet.impulse = _transform.position;
                        car.WheelSet.applyImpulse = true;
                        car.WheelSet.obstacleHit = true;
                        car.Get_Msg("hit", car);
                    }
                    // Only the non-AI car the camera follows updates TotalObstacles, its own
                    // counter and the obstacle achievements, whether or not its shield was up.
                    if (!car.AI && car.IsFollowedByCamera())
                    {
                        Player.SaveGame.TotalObstacles++;
                        car.obstaclesHit++;
                        Achievements.CheckObstacles();
                    }
                    break;
                }
            case 15:
                {
                    (coll.GetComponent(typeof(MissileHead)) as MissileHead).Detonate(_transform);
                    break;
                }
        }
        // Runs for colliders on every layer, so any trigger entry removes the obstacle.
        Explode(lay);
    }

    public void Explode(int lay)
    {
        if(CollisionFX)
        {
            v = _transform.position;
            // For the followed car, the effect is pushed 2 units along the camera's forward
            // direction so it shows in front of the view.
            if (lay == 10 && car!=null && car.IsFollowedByCamera())
            {
                v += Camera_SC.instance._transform.forward * 2;
            }
            Drakkar.D_MainSpawner.spawn(CollisionFX);
            Drakkar.D_MainSpawner.instance.tr.position = v;
        }
        this.gameObject.SetActive(false);
    }
}
