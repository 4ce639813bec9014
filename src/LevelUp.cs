using UnityEngine;

/// <summary>
/// The "level up" glare on the reward window ("levelUp"). RewardsPF starts it with
/// SetState(s_showGlare) once the coins are counted and waits for isComplete before showing the
/// reward card: the glare fades in while turning, holds, then fades out.
/// </summary>
public class LevelUp : MonoBehaviour {

	public static int s_showGlare = 1;
	const int s_idle = 0, s_hold = 2, s_fadeOut = 3, s_done = 4;

	public SpriteRenderer glare;
	public float fadeSpeed = 2f, holdTime = 1f, turnSpeed = 90f;

	int state = s_idle;
	float alpha, timer;

	void Start()
	{
		SetAlpha(0);
	}

	public void SetState(int newState)
	{
		state = newState;
		timer = holdTime;
	}

	public bool isComplete()
	{
		return state == s_done;
	}

	void Update()
	{
		if (state == s_idle || state == s_done)
		{
			return;
		}
		glare.transform.Rotate(new Vector3(0, 0, turnSpeed * Time.deltaTime));
		if (state == s_showGlare)
		{
			alpha = Mathf.Min(1f, alpha + fadeSpeed * Time.deltaTime);
			if (alpha >= 1f) state = s_hold;
		}
		else if (state == s_hold)
		{
			timer -= Time.deltaTime;
			if (timer <= 0) state = s_fadeOut;
		}
		else if (state == s_fadeOut)
		{
			alpha = Mathf.Clamp01(alpha - fadeSpeed * Time.deltaTime);
			if (alpha <= 0) state = s_done;
		}
		SetAlpha(alpha);
	}

	void SetAlpha(float a)
	{
		Color c = glare.color;
		c.a = a;
		glare.color = c;
	}
}
