using UnityEngine;

/// <summary>
/// The reward window's card: a tap opens the detail of the card won. RewardsPF switches its
/// collider (cardObjCollider) off while the detail or the rating dialog is up.
/// </summary>
public class RewardCardButton : MonoBehaviour {

	void OnMouseUp()
	{
		RewardsPF rewards = GetComponentInParent<RewardsPF>();
		// Battle and match-3 artifact cards come from the same prefab: only a reward window's card opens its detail.
		if (rewards == null) return;
		OpenCardDetail.cardMetaObjectID = GetComponent<CardObj>().cardMeta.objectID;
		// Empty data id: the detail shows the card type won, as the store's reward cards do.
		OpenCardDetail.cardDataObjectID = string.Empty;
		GetComponent<OpenCardDetail>().OpenCardDetailPanel(null, null);
		rewards.OnCardDetailOpen();
		if (!ServerData.Instance.my_player.questTutDone && Application.loadedLevelName == Values.scenes[Values.scn_match3])
		{
			rewards.ShowOpenCardDetail();
		}
	}
}
