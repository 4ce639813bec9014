/*
 * Holds one featured-carousel entry read from a RestObject. Every key has a fallback when it is
 * absent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FeaturedMeta
{
	public int platform;
	public int type;
	public int linkType;
	public string link_id;
	public int vipLevel;
	public int segment;
	public DateTime availableUntil;
	public List<string> specificCards = new List<string>();
	public bool hasURL = false;
	public Sprite imageSprite;
	public bool isActive;
	public Uri url;
	public int priority;
	public string stringUrl;
	public string packId;
	public int hours;
	public bool limitOnePerUser;

	/// <summary>
	/// Defaults used when a key is missing: active, platform and VIP set to "both", priority 10, 24
	/// hours, no expiry date (DateTime.MinValue), no image, and empty strings for the link id, URL
	/// and pack id.
	/// </summary>
	public void LoadFromParseObject(RestObject p)
	{
		if (p.ContainsKey ("newIsActive")) {
			isActive = p.Get<bool>("newIsActive");
		} else {
			isActive = true;
		}
		
		if (p.ContainsKey ("Platform")) {
			platform = p.Get<int> ("Platform");
		} else {
			platform = Values.fplat_both;
		}
		
		if (p.ContainsKey ("vip_level")) {
			vipLevel = p.Get<int> ("vip_level");
		} else {
			vipLevel = Values.fvip_both;
		}
		
		if (p.ContainsKey ("type")) {
			type = p.Get<int> ("type");
		} else {
			type = 0;
		}
		
		if (p.ContainsKey ("linkType")) {
			linkType = p.Get<int> ("linkType");
		} else {
			linkType = 0;
		}
		
		if (p.ContainsKey ("link_id")) {
			link_id = p.Get<string> ("link_id");
		} else {
			link_id = string.Empty;
		}

		if (p.ContainsKey ("segment")) {
			segment = p.Get<int> ("segment");
		} else {
			segment = 0;
		}

		if (p.ContainsKey ("time")) {
			availableUntil = p.Get<DateTime>("time");
		} else {
			availableUntil = DateTime.MinValue;
		}
		
		if (p.ContainsKey ("image")) {
			// A present but null image leaves url unchanged and hasURL false. FeaturedCard only
			// loads an image when hasURL is true.
			Uri newURL = p.Get<Uri> ("image");
			
			if (newURL == null) {
				hasURL = false;
			} else {
				url = newURL;
				hasURL = true;
			}
		} else {
			hasURL = false;
		}
		
		if (p.ContainsKey ("specific_cards")) {
			List<object> specificCardList = p.Get<List<object>> ("specific_cards");
			
			// Ids are stored as strings without duplicates, and a repeated id in the source list
			// is skipped. Entries already in the list are kept.
			foreach (object cardID in specificCardList) {
				if (!specificCards.Contains (cardID.ToString ())) {
					specificCards.Add (cardID.ToString ());
				}
			}
		} else {
			specificCards = new List<string>();
		}
		
		if (p.ContainsKey ("priority")) {
			priority = p.Get<int>("priority");
		} else {
			priority = 10;
		}
		
		if (p.ContainsKey ("URL")) {
			stringUrl = p.Get<string>("URL");
		} else {
			stringUrl = string.Empty;
		}

		if (p.ContainsKey("packId")) {
			// The pack is stored as a reference object, and only its ObjectId is kept here.
			// FeaturedCard matches that id against the store data.
			packId = p.Get<RestObject>("packId").ObjectId;
		} else {
			packId = string.Empty;
		}
		
		if (p.ContainsKey("hours")) {
			hours = p.Get<int>("hours");
		} else {
			hours = 24;
		}
		
		if (p.ContainsKey("limitOnePerUser")) {
			limitOnePerUser= p.Get<bool>("limitOnePerUser");
		} else {
			limitOnePerUser = false;
		}

	}
}
