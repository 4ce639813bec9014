using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "select a card" label in the second card slot of the evolve and enhance screens (their
/// SelectACardText object): shown while no card is picked. The managers change its text to MERGED
/// or SACRIFICED once the card is busy.
/// </summary>
public class SelectACardText : MonoBehaviour {

	Text label;

	void Start () {
		label = GetComponent<Text>();
	}

	void Update () {
		label.enabled = EvolutionManager.selectedCard == null && EnhancementManager.selectedCard == null;
	}
}
