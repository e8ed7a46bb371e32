/*
 * Each frame in playMode, advances t by speed per second and moves the object along path, using t
 * as a parameter or as a distance.
 */
using UnityEngine;

class BezierController : MonoBehaviour
{
	public BezierPath path;
	public bool byDist;
	public float speed = 1;
	public bool playMode;

	float t = 0;

	void Start()
	{
	}
	
	void Update()
	{
		if (playMode)
		{
			t += speed * Time.deltaTime;

			if (!byDist) { transform.position = path.GetPositionByT(t); }
			else { transform.position = path.GetPositionByDistance(t); }
		}
	}

}
