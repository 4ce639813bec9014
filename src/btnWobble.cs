using UnityEngine;

/// <summary>
/// Makes a button pulse in size once init is called, to draw the eye to it.
/// </summary>
public class btnWobble : MonoBehaviour {

	public float amount = 0.06f;
	public float speed = 6f;
	private Vector3 baseScale;
	private bool wobbling;
	private float time;

	public void init()
	{
		if (!wobbling)
		{
			baseScale = transform.localScale;
			wobbling = true;
		}
		time = 0;
	}

	void Update()
	{
		if (wobbling)
		{
			time += Time.deltaTime;
			transform.localScale = baseScale * (1f + amount * Mathf.Sin(time * speed));
		}
	}
}
