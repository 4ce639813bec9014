using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs a drop-down of link buttons with four states: closed, opening, open and closing.
/// handleDropDown sets a target position for each button, and Update moves the buttons toward their
/// targets at a speed that grows each frame. When every button has arrived, Update moves to open or
/// closed and hides the buttons after closing. handleTouch opens the link for the tapped button, or
/// toggles the menu when the tap misses all the buttons.
/// </summary>
public class WatchEpisode : MonoBehaviour {

	public GameObject[] buttons;
	private Vector3[] buttonPosArr;
	private float velocity = .1f, speed;

	public int state;
	public int s_closed = 0;
	private int s_opening = 1;
	private int s_open = 2;
	private int s_closing = 3;

	// Use this for initialization
	void Start () {
		// The target array matches buttons one to one, so buttons must be assigned before Start
		// runs.
		buttonPosArr = new Vector3[buttons.Length];
	}

	public void handleDropDown() {
		// When the menu opens, each button starts at the menu's own position and drops (i + 1)
		// menu heights, with 5% spacing. With a height of 1 and y = 0, the targets are -1.05,
		// -2.1, and so on. From any other state, all targets return to the menu's position.
		if(state == s_closed) {
			for(int i = 0; i < buttons.Length; i++)  {
				buttons[i].SetActive(true);
				buttons[i].transform.position = gameObject.transform.position;
				buttonPosArr[i] = Util.AssignVecY(gameObject.transform.position, 
						gameObject.transform.position.y - gameObject.GetComponent<Renderer>().bounds.size.y*(i+1)*1.05f);
				buttonPosArr[i].z = -.05f;

			}
			state = s_opening;
		} else {
			for(int i = 0; i < buttons.Length; i++) {
				buttonPosArr[i] = gameObject.transform.position;
			}
			state = s_closing;
		}
		// Each move starts from zero speed, so the first frame does not move the buttons.
		speed = 0;
	}

	public void handleTouch(RaycastHit hit, List<LocationMeta> locations) {
		bool hitButton = false;
		Debug.Log("handleTouch");
		for(int i = 0; i < buttons.Length; i++) {
			Debug.Log(buttons[i].name + " " + hit.transform.gameObject.name);
			if(buttons[i].name == hit.transform.gameObject.name) {
				hitButton = true;
				Debug.Log("hitFound");
				// The checks run in order, and any tapped button whose name has none of the three
				// words opens the Showtime link.
				if(buttons[i].name.Contains("Amazon")) {
					Application.OpenURL(locations[0].subLocations[0].v_amazonURL);
				} else if(buttons[i].name.Contains("Google")) {
					Application.OpenURL(locations[0].subLocations[0].v_googleURL);
				} else if(buttons[i].name.Contains("Itunes")) {
					Application.OpenURL(locations[0].subLocations[0].v_itunesURL);
				} else {
					Application.OpenURL(locations[0].subLocations[0].v_showtimeURL);
				}
			}
			
		}
		// A tap that hits no button toggles the menu, so it opens when closed and closes in every
		// other state.
		if(Util.tapPressed) {
			if(!hitButton)
				handleDropDown();
		}
	}

	// Update is called once per frame
	void Update () {
		bool done = true;
		if(state == s_opening || state == s_closing) {
			for(int i = 0; i < buttons.Length; i++) {
				buttons[i].transform.position = Vector3.MoveTowards(buttons[i].transform.position, buttonPosArr[i], speed);
				if(buttons[i].transform.position != buttonPosArr[i]) {
					done = false;
				}
			}
			if(done) {
				if(state == s_closing) {
					for(int i = 0; i < buttons.Length; i++) {
						buttons[i].SetActive(false);
					}
					state = s_closed;
				} else
					state = s_open;
			} else {
				// The speed grows by velocity × deltaTime on every frame that is not finished, so
				// the buttons speed up evenly over time.
				speed += velocity*Time.deltaTime;
			}
		}
	}
}
