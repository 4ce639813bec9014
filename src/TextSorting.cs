using UnityEngine;

public class TextSorting : MonoBehaviour {
    public string layerName;
    public int laryerOrder;

	// Use this for initialization
	void Start () {
        // Puts the text mesh renderer into the chosen sorting layer and order so it draws above
        // sprites.
        GetComponent<Renderer>().sortingLayerName = layerName;
        GetComponent<Renderer>().sortingOrder = laryerOrder;
        TextMesh text = GetComponent<TextMesh>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
