/*
 * Each enable resets the timer, scale and position. Every LateUpdate then grows the scale from
 * initial to final over MaxTime and sets the height from VerticalMovement.
 */
using UnityEngine;

public class ShockWaveDriver : MonoBehaviour 
{
	public float MaxTime;
    public AnimationCurve VerticalMovement;
    Transform _transform;
	Vector3 initial = new Vector3(5,15,5);
	Vector3 final = new Vector3(21,15,21);
	Vector3 initPos;
	float life, t;

	void Awake()
	{
		_transform = transform;
		initPos = _transform.localPosition;
	}

	void OnEnable()
	{
		life = 0;
		_transform.localScale = initial;
		_transform.localPosition = initPos;
	}
	
	void LateUpdate()
	{
		t = life/MaxTime;
		// Vector3.Lerp clamps, so the scale stays at final after MaxTime while the curve is still
		// evaluated past 1.
		_transform.localScale = Vector3.Lerp(initial,final,t);
        // Only the height comes from the curve; the x and z of initPos are replaced with 0.
        _transform.localPosition = Vector3.up * VerticalMovement.Evaluate(t);
		life += Time.deltaTime;
	}

}
