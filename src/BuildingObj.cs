/*
 * A map building's behaviour: init must run before setupText or setEpisodeTimerText, since it
 * caches the player data, lock renderer, name background and text components they use. setupText
 * appends one rewards line per sub-location to the name text, then resizes and shifts the
 * background to fit the line count. setEpisodeTimerText shows the lock and arms a countdown that
 * Update lowers each frame, hiding the lock once time runs out.
 */
using System;
using UnityEngine;

/// <summary>
/// Handles buildings and map features.
/// </summary>
public class BuildingObj : MonoBehaviour
{
	GameObject spinner;
	public LocationMeta locationData;

	public PopupObj popUp;

	//building text
	private TextMeshWrap buildingNameWrap;
	private TextMesh buildingNameMesh;
	public SpriteRenderer nameBG;

	public SpriteRenderer lockImg;
	public Sprite[] lockSprites;

	public Quests quests;

	private ServerData srvr;
	private PlayerData player;

	public TextMesh episodeTimeLockText;
	/// <summary>
	/// Seconds left until the episode end date; only counted down while checkEventTimerLock is set.
	/// </summary>
	private double timeEndRemaining;
	private bool checkEventTimerLock;

	private void Start()
	{
		spinner = transform.Find("wheel").gameObject;
	}

	public void init(LocationMeta locationData)
	{
		srvr = ServerData.Instance;
		player = srvr.my_player;

		episodeTimeLockText.gameObject.SetActive(false);

		lockImg = (SpriteRenderer)transform.Find("lock").gameObject.GetComponent<Renderer>();

		this.locationData = locationData;

		nameBG = transform.Find("nameBG").GetComponent<SpriteRenderer>() as SpriteRenderer;
		buildingNameWrap = transform.Find("buildingName").GetComponent<TextMeshWrap>();
		buildingNameMesh = buildingNameWrap.gameObject.GetComponent<TextMesh>();
	}

	public void setupText(bool locked)
	{
		// count is treated as the number of text lines; each rewards line added below raises it by
		// one.
		int count = buildingNameWrap.wrapText(locationData.name.Trim());

		//building
		if (!locked)
		{
			string questRewardsKey = String.Empty;

			for (int i = 0; i < locationData.subLocations.Count; i++)
			{
				questRewardsKey = locationData.subLocations[i].questMapObjectId;

				int rewardsCount = 0;
				// A sub-location with no entry in the player's quest dictionary counts as zero
				// rewards.
				if (player.questsDict.ContainsKey(questRewardsKey))
				{
					PlayerQuestData pqd = player.questsDict[questRewardsKey];
					rewardsCount = pqd.rewardsArray.Count;
				}

				// Grey when every reward is collected, red otherwise; with a maximum of 3, "2/3"
				// shows red.
				if (rewardsCount == Values.questMaxRewards)
				{
					buildingNameMesh.text += "<color=#C0c0c0ff><b>";
				}
				else
				{
					buildingNameMesh.text += "<color=#E10000ff><b>";
				}

				buildingNameMesh.text += (System.Environment.NewLine + " Rewards : " + rewardsCount + "/" + Values.questMaxRewards);
				buildingNameMesh.text += "</b></color>";
				count += 1;
			}
		}

		// With count 3 the scale value passed is 0.48 and the offset -0.2; a single line passes 0
		// for both.
		nameBG.transform.localScale = Util.CopyVecY(nameBG.transform.localScale, 0.16f * (count - 1));

		float yOffset = -0.1f * (count - 1);
		nameBG.transform.position = Util.CopyVecY(nameBG.transform.position, yOffset);
		buildingNameMesh.transform.position = Util.CopyVecY(buildingNameMesh.transform.position, yOffset);
	}

	public void setEpisodeTimerText(DateTime endDate)
	{
		lockImg.enabled = true; //force this when there is a timer
		episodeTimeLockText.gameObject.SetActive(true);
		timeEndRemaining = Util.GetRemainingTimeInSeconds(endDate);

		// An end date already past hides the lock at once and never arms the countdown.
		if (timeEndRemaining < 0)
		{
			disableLockOnExpire();
		}
		else
		{
			checkEventTimerLock = true;
		}
	}

	private void disableLockOnExpire()
	{
		lockImg.enabled = false;
		episodeTimeLockText.gameObject.SetActive(false);
	}

	private void Update()
	{
		spinner.transform.localEulerAngles = Util.CopyVec(spinner.transform.localEulerAngles, 0, 0, 1);

		// This is Episodes dont waste time checking this for even other building locks
		if (checkEventTimerLock)
		{
			//spin the wheel on icon
			spinner.transform.localEulerAngles = Util.CopyVec(spinner.transform.localEulerAngles, 0, 0, 1);

			//keep updating the timer on lock
			if (timeEndRemaining >= 0)
			{
				timeEndRemaining -= Time.deltaTime;
				episodeTimeLockText.text = Util.CountDownNoRoutine(timeEndRemaining);
			}
			else
			{
				// The enabled check makes the hide run once, though checkEventTimerLock stays
				// true.
				if (lockImg.enabled)
				{
					disableLockOnExpire();
				}
			}
		}
	}
}
