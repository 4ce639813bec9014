/*
 * Flies a match-3 symbol sprite from where it was spawned to a card's symbol, then briefly
 * enlarges that symbol and destroys itself. Init is a coroutine, so it runs only when started with
 * StartCoroutine.
 */
using UnityEngine;
using System.Collections;

public class SymbolParticles : MonoBehaviour {
	public IEnumerator Init(int symbolType,CardObj card) {
		Vector3 dest = card.transform.TransformPoint(card.symbol.transform.localPosition);
		
		GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[symbolType]);
		
		GetComponent<SpriteRenderer>().sortingLayerName = Util.sortingLayer7;
		GetComponent<TrailRenderer>().sortingLayerName = Util.sortingLayer6;
		
		yield return new WaitForSeconds(0.5f);
		
		// Moves at 20 units per second. MoveTowards lands exactly on dest, so the loop ends.
		while(this.transform.position != dest) {
			this.transform.position = Vector3.MoveTowards(this.transform.position,dest,20.0f * Time.deltaTime);
			yield return null;
		}
		
		if(ServerData.Instance.my_player.questTutDone) {
			// The symbol is reset to this fixed scale, not to the scale it had before.
			Vector3 orgSymbolScale = new Vector3(0.814f,0.814f,0.814f);
			card.symbol.transform.localScale = card.symbol.transform.localScale + new Vector3(0.2f,0.2f,0.2f);
			yield return new WaitForSeconds(0.2f);
			card.symbol.transform.localScale = orgSymbolScale;
		}

		Destroy(gameObject);
	}
}
