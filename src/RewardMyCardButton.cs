using UnityEngine;

/// <summary>
/// The reward window's "my cards" button: a tap goes to the deck builder. RewardsPF switches its
/// collider off while a tutorial or the level-up needs the player elsewhere.
/// </summary>
public class RewardMyCardButton : MonoBehaviour {

	void OnMouseUp()
	{
		Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
	}
}
