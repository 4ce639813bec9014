/*
 * Holds a card still for two seconds, then pushes it sideways toward x = 0 each physics step until
 * it hits something; both objects are then destroyed and EvolveAnimationController's shared
 * collided flag is set.
 */
using UnityEngine;

public class AnimatingCard : MonoBehaviour {

	
	public float timer;
	private int directionIndicator;

	private Rigidbody2D rigid;
	private BoxCollider2D collider;
	private SpriteRenderer sprite;
	private EvolveAnimationController evolveAnimController;

	// Use this for initialization
	void Start ()
	{
		timer = 0f;
		rigid = GetComponent<Rigidbody2D> ();
		collider = GetComponent<BoxCollider2D> ();
		evolveAnimController = GetComponentInParent<EvolveAnimationController> ();
			
		// A card right of the origin is pushed left and one left of it is pushed right; at exactly
		// zero the indicator stays 0, so no force is applied.
		if (transform.position.x > 0)
			directionIndicator = -1;
		if (transform.position.x < 0)
			directionIndicator = 1;
	}
	
	// Update is called once per frame
	void Update ()
	{
		timer += Time.deltaTime;
	}

	void FixedUpdate ()
	{
		if(timer >= 2.0f) rigid.AddForce (Vector2.right * directionIndicator * 500);
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		Destroy (gameObject);
		Destroy (collision.collider.gameObject);
		EvolveAnimationController.collided = true;
	}

}
