/*
 * Sets a particle system's renderer to a chosen sorting layer and order at start, and destroys the
 * object once the system has no live particles if selfDestruct is set.
 */
using UnityEngine;

public class MatchParticles
{
		public int type;
		public Vector3 pos;
}

public class ParticleSortingFix : MonoBehaviour {
	public bool selfDestruct = true;
	public string layer = "Particles";
	public int layerOrder = -1;

	// Use this for initialization
	void Start () {
		// Objects with this exact clone name keep their own sorting settings.
		if(gameObject.name != "particleSmokeCardDrop(Clone)") {
			GetComponent <ParticleSystem>().GetComponent<Renderer>().sortingLayerName = layer;
			GetComponent <ParticleSystem>().GetComponent<Renderer>().sortingOrder = layerOrder;
		}
	}

	/// <summary>
	/// The new values take effect only if this runs before Start, the one place they are applied.
	/// </summary>
	public void setLayer (string newLayer,int newOrder) {
		layer = newLayer;
		layerOrder = newOrder;
	}

	public void activate (Vector3 pos) {
		transform.position = pos;
	}

	void Update () {
		if(GetComponent<ParticleSystem>() != null && !GetComponent<ParticleSystem>().IsAlive() && selfDestruct) {
			Destroy (gameObject);
		}
	}
}
