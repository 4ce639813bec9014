using UnityEngine;

/// <summary>
/// Damage number that floats up from a hit card, fades and removes itself.
/// </summary>
public class HitRising : MonoBehaviour {

	public float riseSpeed = 1.5f;
	public float lifeTime = 1f;
	private TextMesh text;
	private float timer;

	public void init(int amount)
	{
		text = GetComponent<TextMesh>();
		text.text = "-" + amount;
		timer = lifeTime;
	}

	void Update()
	{
		timer -= Time.deltaTime;
		transform.position += Vector3.up * (riseSpeed * Time.deltaTime);
		if (text != null)
		{
			Color c = text.color;
			text.color = new Color(c.r, c.g, c.b, Mathf.Clamp01(timer / lifeTime));
		}
		if (timer <= 0)
		{
			Destroy(gameObject);
		}
	}
}
