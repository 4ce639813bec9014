/*
 * Holds the numeric settings for one deck layout type, such as grid size, offsets, curve, depth
 * and animation speed.
 */
using UnityEngine;

public class DeckLayoutClass {

	public layoutName layoutType;
	
	public int minVal;
	public int maxVal;
	
	public float invX;
	public float invY;
	public int numCards;
	public int numRows;
	public int numCols;
	public float offsetX;
	public float offsetY;
	public float curve;
	public float depth;
    public float cameraDepth;
    public float animSpeed;
}
