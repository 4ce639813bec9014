/*
 * Pairs a card's data with its UI images; CompareTo sorts entries by cardMeta.attack in descending
 * order.
 */
using UnityEngine;

[System.Serializable]
public class CollectionImages : System.IComparable
{
    public CardMeta cardMeta;
	public CardData cardData;
    public UnityEngine.UI.Image image;
	public int frameType=0;
	public UnityEngine.UI.Image border=null;
	public UnityEngine.UI.Image pentagram=null;
    public int CompareTo(object other)
    {
        return (other as CollectionImages).cardMeta.attack.CompareTo(this.cardMeta.attack);
    }
}
