/*
 * Puts the attached TrailRenderer on Util's foreground sorting layer, at order zero.
 */
using UnityEngine;

public class trailEffectLayerFix : MonoBehaviour {

	private TrailRenderer trail;

	void Start () {
		trail = GetComponent<TrailRenderer>();
		trail.sortingLayerName = Util.layersArray[Util.l_foreground];
		trail.sortingOrder = 0;
	}
}
