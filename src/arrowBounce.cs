using UnityEngine;

/// <summary>
/// Tutorial arrow that bounces toward what it points at, around the position last set.
/// </summary>
public class arrowBounce : MonoBehaviour {

	public arrowDirection arrowPointingTo = arrowDirection.down;
	public float distance = 0.3f;
	public float speed = 4f;
	private Vector3 startPos;
	private float time;

	void Awake()
	{
		startPos = transform.position;
	}

	public void setPositon(Vector3 pos)
	{
		startPos = pos;
		resetPos();
	}

	public void resetPos()
	{
		time = 0;
		transform.position = startPos;
	}

	void Update()
	{
		time += Time.deltaTime;
		Vector3 dir = arrowPointingTo == arrowDirection.down ? Vector3.down : Vector3.up;
		transform.position = startPos + dir * (distance * Mathf.Abs(Mathf.Sin(time * speed)));
	}
}
