/*
 * Plays a frame-by-frame animation on the attached SpriteRenderer, showing the next spriteList
 * entry every frameDelay seconds while isPlaying is set. Play, Pause and Stop only toggle that
 * flag. A non-looping run that finishes leaves the index past the end, and Play wraps it back to
 * the first frame.
 */
using UnityEngine;

public class AnimateComponent : MonoBehaviour {
	private SpriteRenderer animationDisplay;
	public Sprite[] spriteList;
	public float frameDelay = 0.2f;
	public bool loop;
	public bool isPlaying;
	private int sprtIdx;
	private float timer;

	// Use this for initialization
	void Start () {
		// The renderer starts hidden, and only Play or Show turns it on.
		animationDisplay = gameObject.GetComponent<SpriteRenderer>();	
		
		if(animationDisplay == null){		
			Debug.LogError("SpriteRenderer Component not attached to GameObject. Please attach one.");
		}else{
			animationDisplay.enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(isPlaying){
			animationDisplay.sprite = spriteList[sprtIdx];
			// Dividing by timeScale makes frames advance in real time, so a slowed game still
			// animates; while timeScale is 0 the timer holds.
			if(Time.timeScale > 0f){
				timer += Time.deltaTime / Time.timeScale;
			}
			
			// The timer is reset to zero rather than reduced, so any time past frameDelay is
			// dropped.
			if(timer > frameDelay){				
				timer = 0;
				sprtIdx++;
				
				// Without loop the index stays at spriteList.Length, but Stop clears isPlaying, so
				// Update doesn't read that slot again.
				if(sprtIdx >= spriteList.Length){
					if(loop){
						sprtIdx = 0;
					}else{
						Stop();
					}
				}
			}
		}
	}
	
	public void Restart(){
		sprtIdx = 0;
		Play();
	}
	
	public void Play(){
		if(sprtIdx >= spriteList.Length){
			sprtIdx = 0;
		}
		
		if(animationDisplay == null) {
			animationDisplay = gameObject.GetComponent<SpriteRenderer>();	
		}

		animationDisplay.enabled = true;		
		isPlaying = true;
	}
	
	public void Stop(){
		isPlaying = false;
	}
	
	public void Pause(){
		isPlaying = false;
	}
	
	public void Hide(){
		animationDisplay.enabled = false;
	}
	
	public void Show(){
		animationDisplay.enabled = true;
	}

	public void setFrameIdx(int idx){
		if(idx < spriteList.Length){
			animationDisplay.sprite = spriteList[idx];
		}
	}
}
