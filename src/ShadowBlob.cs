/*
 * Each LateUpdate, casts a ray straight down from the Caster for up to FarOcclusion. On a hit, the
 * blob is placed DistanceOffset above the surface and optionally tinted by height. It is tilted to
 * the surface normal and then has its local yaw cleared. With no surface in range, the renderer is
 * hidden. Setting calculate to false freezes the blob where it is.
 */
using UnityEngine;

//ogni frame calcola l'ombra
public class ShadowBlob : MonoBehaviour {
	
	public Transform Caster;
	public float DistanceOffset = 0.05f;
	public float NearOcclusion = 0.5f, FarOcclusion = 3;
    public bool NoOrientation;
    public bool calculateColor = true;
    internal bool calculate = true;
	public bool colorize;
	public LayerMask Layers;
    internal float ColorOffset;
	
	Transform _transform;
	Color initialColor;
	Vector3 v3;
	Ray ray;
	RaycastHit hit;
    Renderer _renderer;
    Drakkar.QuadMapper quad;

	void Awake()
    {
        _transform = transform;
        _renderer = renderer;
        quad = GetComponent<Drakkar.QuadMapper>();
		initialColor = quad.col;
		ray = new Ray(Vector3.zero,-Vector3.up);
	}
	
	void LateUpdate()
    {
        if(!calculate)
        {
            return;
        }
		v3 = Caster.position;
		ray.origin = v3;
		if(Physics.Raycast(ray,out hit,FarOcclusion,Layers.value))
        {
            _renderer.enabled = true;
			v3.y = hit.point.y + DistanceOffset;
            if(calculateColor)
            {
			    // The gap includes DistanceOffset, and Color.Lerp clamps. Example: Near 0.5, Far
			    // 3, offset 0 and a gap of 1.75 give (1.75-0.5)/2.5 = 0.5, halfway from black; a
			    // gap of 0.5 or less gives black.
			    quad.SetColor(Color.Lerp(Color.black,colorize?initialColor:Color.white,ColorOffset + (ray.origin.y - v3.y - NearOcclusion)/(FarOcclusion-NearOcclusion)));
            }

            if (!NoOrientation)
            {
                _transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
            }

			_transform.position = v3;
            v3 = _transform.localRotation.eulerAngles;
            v3.y = 0;
            _transform.localRotation = Quaternion.Euler(v3);
		}
        else
        {
            _renderer.enabled = false;
        }
	}
}
