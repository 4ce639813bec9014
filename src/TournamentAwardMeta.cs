/*
 * Copies a tournament award's reward fields out of a RestObject. Each field is set only when its
 * key is present, so a missing key leaves the field's earlier or default value.
 */
using System.Collections.Generic;
using UnityEngine;

public class TournamentAwardMeta {
    public string awardObjectID;

    public int rankTierTop;
	
	public int rankTierBottom;
	
	public int silverReward;
	
	public int goldReward;
	
	public List<string> cardIdRewards = new List<string>();
	
	public int setId;

	public string otherAwardText;
	
	public TournamentAwardMeta() {
	}
	
	public void LoadAward(RestObject p) {
		awardObjectID = p.ObjectId;
		if (p.ContainsKey("rankTierTop")) {
			rankTierTop = p.Get<int>("rankTierTop");
		}
		
		if (p.ContainsKey("rankTierBottom")) {
			rankTierBottom = p.Get<int>("rankTierBottom");
		}
		
		if (p.ContainsKey("silverReward")) {
			silverReward = p.Get<int>("silverReward");
		}
		
		if (p.ContainsKey("goldReward")) {
			goldReward = p.Get<int>("goldReward");
		}
		
		// Card IDs are appended to the existing list, so loading twice into one instance
		// accumulates them.
		if (p.ContainsKey("cardIdRewards")) {
			
			List<object> printIdList = p.Get<List<object>>("cardIdRewards");
			for (int i = 0; i < printIdList.Count; i++) {
				// Each element is cast to string, so a non-string entry throws
				// InvalidCastException.
				string printId = (string)printIdList[i];
				cardIdRewards.Add(printId);
			}			
		}
		
		if (p.ContainsKey("setId")) {
			setId = p.Get<int>("setId");
		}		
		if (p.ContainsKey("otherAwards")) {
			otherAwardText = p.Get<string>("otherAwards");
		} else {
			// Unlike the other fields, a missing otherAwards key resets the text to empty instead
			// of keeping the previous value.
			otherAwardText = string.Empty;
		}
	}
}
