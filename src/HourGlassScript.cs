using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Animates an hourglass image. Update turns it toward a target 180 degrees further at 100 degrees
/// per second, and on arrival it stops turning and starts UpdateRotation, which steps through the
/// sprites, sets the next target and lets rotation resume.
/// </summary>
public class HourGlassScript : MonoBehaviour {

	private bool canRotate					=	true;
	private bool runOnce					=	true;
	public Sprite[] hourGlassSprites;

	private RectTransform hourGlassRect;
	private Vector3 currentRotation;

	private Quaternion curRot;

	private Image hourGlassImg;

	private int roundCount					= 0;

	// Use this for initialization
	void Start () {
		hourGlassRect = GetComponent<RectTransform> ();
		hourGlassImg = GetComponent<Image> ();
		curRot = hourGlassRect.rotation * Quaternion.Euler (0, 0, -180);
	}
	
	// Update is called once per frame
	void Update () {
	
		if (canRotate) {
			hourGlassRect.rotation = Quaternion.RotateTowards (hourGlassRect.rotation, curRot, 100 * Time.deltaTime);
		}

		// Approximate quaternion equality with the target; runOnce makes sure only one sprite coroutine starts per half
		// turn.
		if (hourGlassRect.rotation == curRot && runOnce) {
			canRotate =	false;
			StartCoroutine (UpdateRotation ());
			runOnce = false;		
		}
	}

	void OnEnable(){
	}


	IEnumerator UpdateRotation(){
		// Odd rounds play the sprites forward and even rounds backward, so the frames alternate
		// with each flip. With 5 sprites, each pass lasts about 0.5 seconds.
		if (roundCount % 2 != 0) {
			for (int frame = 0; frame < hourGlassSprites.Length; frame++) {
				hourGlassImg.sprite = hourGlassSprites [frame];
				yield return new WaitForSeconds (0.1f);
			}
		} else {
			for (int frame = hourGlassSprites.Length - 1; frame >= 0; frame--) {
				hourGlassImg.sprite = hourGlassSprites [frame];
				yield return new WaitForSeconds (0.1f);
			}
		}
		curRot = curRot * Quaternion.Euler (0, 0, -180);
		roundCount++;
		runOnce = true;
		canRotate = true; 
	}
}
