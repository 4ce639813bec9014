using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The match-3 quest. Swapping two neighbouring symbols that line up three or more clears them and
/// drops new ones in. A line of the user's card symbol heals the user's card; any other line hits
/// the enemy card of that symbol (double) or else the front enemy, scaled by the user's attack
/// against the target's. Every few moves the front enemy hits back; fewer moves between hits on
/// harder quests. The quest is won when enemyNumText (enemy cards left) reaches 0, lost when the
/// user's card dies.
/// </summary>
public class Match3Mode : MonoBehaviour {
	public static bool canReplayTut;
	public static bool canShake;
	public static float cellHeight = 1f;
	public static Vector3 startPosVec;

	public int cols = 7;
	public int rows = 7;
	public int symbolKinds = 6;
	public float idleHintTime = 5f;
	public TextMesh enemyNumText;
	public Text boardText;
	public RewardsPF rewardWindow;
	public PowerUpMenu powerUpMenu;
	public GameObject backDrop;
	public GenericMsgScr tutorialMsg;
	public bool checkGameState;
	public CardObj userCard { get; private set; }

	ServerData srvr;
	PlayerData player;
	SubLocationMeta subLocationMeta;
	PlayerQuestData playerQuestData;
	List<CardObj> enemyCards = new List<CardObj>();
	List<int> symbols = new List<int>();
	ItemScript[,] tiles;
	ItemScript selected;
	ItemScript[] hintMove;
	int state, s_init = 0, s_idle = 1, s_gameOver = 2;
	int pendingPowerUp, p_none = 0, p_hammer = 1, p_bomb = 2, p_switch = 3;
	bool symbolsEnabled = true;
	int moves, movesPerAttack, movesToAttack;
	float idleTime;

	string tutorialText = "match 3 or more symbols in a row. your card's symbol heals your card, the other symbols hit the enemy cards, twice as hard on their own symbol. beat every enemy card before they beat yours";

	void Update () {
		if (state == s_init) {
			if (Values.serverInitComplete ()) {
				SetupGame ();
			}
			return;
		}
		if (checkGameState) {
			checkGameState = false;
			CheckGameOver ();
		}
		RaycastHit hit;
		if (Util.handleTouch () && Util.checkForHit (out hit, 40) && hit.transform.GetComponent<ItemScript> () != null) {
			Tap (hit.transform.GetComponent<ItemScript> ().i, hit.transform.GetComponent<ItemScript> ().j);
		}
		if (state == s_idle && !canShake && !Busy ()) {
			idleTime += Time.deltaTime;
			if (idleTime > idleHintTime) {
				ShowHint ();
			}
		}
		UpdateBoardText ();
	}

	void SetupGame () {
		srvr = ServerData.Instance;
		player = srvr.my_player;
		subLocationMeta = srvr.getCurSubLocation ();
		if (subLocationMeta != null && player.questsDict.ContainsKey (subLocationMeta.questMapObjectId)) {
			playerQuestData = player.questsDict [subLocationMeta.questMapObjectId];
		}
		if (GameObject.Find ("musicObj") != null) {
			GameObject.Find ("musicObj").GetComponent<GameMusic> ().StartMusic (Values.musicNames.grandGuinol);
		}
		startPosVec = transform.position;

		// The avatar plays; without one, the first character card of the deck.
		CardData userData = player.getAvatar ();
		foreach (KeyValuePair<string, CardData> kvp in player.myDeck.Cards) {
			if (userData == null && kvp.Value.cardMeta.type != Values.c_ability && kvp.Value.cardMeta.type != Values.c_backup) {
				userData = kvp.Value;
			}
		}
		if (userData == null) {
			userData = BattleMode.MetaCard (srvr.activeCharCardMetas [0]);
		}
		userCard = NewCard (userData, -1, startPosVec + new Vector3 (-3f, -cellHeight * (rows + 1), 0));

		List<CardMeta> opponents = new List<CardMeta> ();
		if (subLocationMeta != null) {
			foreach (string id in subLocationMeta.opponentMetaIdList) {
				if (srvr.cardsMetaList.ContainsKey (id)) {
					opponents.Add (srvr.cardsMetaList [id]);
				}
			}
		}
		if (opponents.Count == 0) {
			opponents.Add (srvr.activeCharCardMetas [Random.Range (0, srvr.activeCharCardMetas.Count)]);
		}
		for (int i = 0; i < opponents.Count; i++) {
			enemyCards.Add (NewCard (BattleMode.MetaCard (opponents [i]), i, startPosVec + new Vector3 (cellHeight * 2f * i, cellHeight * 2f, 0)));
		}
		enemyNumText.text = "" + enemyCards.Count;

		// The board always carries the user's and the enemies' symbols, topped up to symbolKinds.
		symbols.Add (userCard.symbolType);
		foreach (CardObj enemy in enemyCards) {
			if (!symbols.Contains (enemy.symbolType)) {
				symbols.Add (enemy.symbolType);
			}
		}
		for (int s = 0; s < Values.symbolNames.Length && symbols.Count < symbolKinds; s++) {
			if (!symbols.Contains (s)) {
				symbols.Add (s);
			}
		}

		int difficulty = Mathf.Clamp (subLocationMeta != null ? subLocationMeta.difficulty : 1, 1, Values.Match3MaxDifficulty);
		movesPerAttack = 2 + Values.Match3MaxDifficulty - difficulty;
		movesToAttack = movesPerAttack;

		tiles = new ItemScript[cols, rows];
		for (int x = 0; x < cols; x++) {
			for (int y = 0; y < rows; y++) {
				tiles [x, y] = NewTile (x, y, startPosVec.y - cellHeight * y);
			}
		}
		RandomizeTypes ();

		if (subLocationMeta != null) {
			Util.LogEvents (Values.al_quest, new Dictionary<string, object> {
				{ "questResult", "S_M3_" + subLocationMeta.episode + "_" + subLocationMeta.locationName }
			});
		}
		if (!player.questTutDone || canReplayTut) {
			if (canReplayTut) {
				Util.LogEvents (Values.al_match3TutReplay);
			}
			canReplayTut = false;
			tutorialMsg.init (tutorialText, "OK");
		}
		state = s_idle;
	}

	CardObj NewCard (CardData data, int idx, Vector3 pos) {
		GameObject prefab = (GameObject)Resources.Load (data.cardMeta.type == Values.c_backup ? "Prefabs/artifactCardObj" : "Prefabs/cardObj");
		CardObj card = ((GameObject)Instantiate (prefab)).GetComponent<CardObj> ();
		card.m3 = this;
		card.idx = idx;
		card.userCard = idx < 0;
		card.transform.position = pos;
		card.init (data);
		return card;
	}

	ItemScript NewTile (int x, int y, float startY) {
		ItemScript tile = ((GameObject)Instantiate (Resources.Load ("Prefabs/Match3/symbolItem"))).GetComponent<ItemScript> ();
		tile.transform.SetParent (transform, true);
		tile.transform.position = new Vector3 (startPosVec.x + cellHeight * x, startY, startPosVec.z);
		tile.i = x;
		tile.UpdatePositionTo (y);
		tile.pushToNormal ();
		return tile;
	}

	void SetType (ItemScript tile, int type) {
		tile.type = type;
		tile.GetComponent<SpriteRenderer> ().sprite = Resources.Load<Sprite> ("Sprites/Match3Symbols/i_" + Values.symbolNames [type]);
	}

	/// <summary>
	/// New symbols everywhere, with no line made already and at least one move left.
	/// </summary>
	void RandomizeTypes () {
		do {
			for (int x = 0; x < cols; x++) {
				for (int y = 0; y < rows; y++) {
					int type;
					do {
						type = symbols [Random.Range (0, symbols.Count)];
					} while ((x >= 2 && tiles [x - 1, y].type == type && tiles [x - 2, y].type == type)
					         || (y >= 2 && tiles [x, y - 1].type == type && tiles [x, y - 2].type == type));
					SetType (tiles [x, y], type);
				}
			}
		} while (FindMove () == null);
	}

	bool CanPlay () {
		if (state != s_idle || Busy ()) {
			Debug.Log ("Match3: the board is not ready for a move");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Taps the symbol at column x, row y (row 0 on top): the first tap selects, a tap on a
	/// neighbour swaps the two. With hammer, bomb or switch armed the tap uses it instead.
	/// </summary>
	public void Tap (int x, int y) {
		if (!symbolsEnabled || !CanPlay () || x < 0 || y < 0 || x >= cols || y >= rows) {
			return;
		}
		StopTheBoard ();
		ItemScript tile = tiles [x, y];

		if (pendingPowerUp == p_hammer || pendingPowerUp == p_bomb) {
			bool bomb = pendingPowerUp == p_bomb;
			pendingPowerUp = p_none;
			List<ItemScript> broken = new List<ItemScript> ();
			foreach (ItemScript t in tiles) {
				if (t == tile || (bomb && t.type == tile.type)) {
					broken.Add (t);
				}
			}
			Clear (broken);
			PowerUpUsed (false, bomb ? 2 : 1, bomb ? Values.al_powerUpUsed_Bomb : Values.al_powerUpUsed_Hammer);
			AfterBoardChange (false);
			return;
		}

		if (selected == null) {
			selected = tile;
			tile.pushToFront ();
			return;
		}
		ItemScript first = selected;
		ResetSelection ();
		if (first == tile) {
			return;
		}
		if (pendingPowerUp == p_switch) {
			pendingPowerUp = p_none;
			SwapTiles (first, tile);
			PowerUpUsed (false, 3, Values.al_powerUpUsed_Switch);
			AfterBoardChange (false);
			return;
		}
		if (Mathf.Abs (first.i - tile.i) + Mathf.Abs (first.j - tile.j) != 1) {
			selected = tile;
			tile.pushToFront ();
			return;
		}
		SwapTiles (first, tile);
		if (FindMatches ().Count == 0) {
			// No line made: the symbols go back and no move is counted.
			SwapTiles (first, tile);
			Debug.Log ("Match3: that swap makes no line");
			return;
		}
		moves++;
		AfterBoardChange (true);
	}

	public void Swap (int x1, int y1, int x2, int y2) {
		ResetSelection ();
		Tap (x1, y1);
		Tap (x2, y2);
	}

	void ResetSelection () {
		if (selected != null) {
			selected.pushToNormal ();
		}
		selected = null;
	}

	void SwapTiles (ItemScript a, ItemScript b) {
		int type = a.type;
		SetType (a, b.type);
		SetType (b, type);
	}

	void AfterBoardChange (bool isMove) {
		Resolve ();
		if (isMove && --movesToAttack <= 0) {
			movesToAttack = movesPerAttack;
			CardObj attacker = FrontEnemy (null);
			if (attacker != null && !userCard.healthDeath) {
				// The strike takes the attacker's attack (double on the user's symbol) off the user's health, as in
				// battle: without m3 the card takes the amount as it is.
				userCard.m3 = null;
				userCard.Hit (attacker.getAttack () * (attacker.symbolType == userCard.symbolType ? 2 : 1));
				userCard.m3 = this;
			}
		}
		if (FindMove () == null) {
			RandomizeTypes ();
		}
		idleTime = 0;
	}

	/// <summary>
	/// Clears lines until none is left; every hit and heal is summed per card and dealt once, as a
	/// card's Hit replaces a drop still running.
	/// </summary>
	void Resolve () {
		Dictionary<CardObj, float> hits = new Dictionary<CardObj, float> ();
		float heal = 0;
		List<List<ItemScript>> lines;
		while ((lines = FindMatches ()).Count > 0) {
			List<ItemScript> cleared = new List<ItemScript> ();
			foreach (List<ItemScript> line in lines) {
				int type = line [0].type;
				float bonus = line.Count - 2;
				if (type == userCard.symbolType) {
					heal += bonus;
				} else {
					CardObj target = null;
					foreach (CardObj enemy in enemyCards) {
						if (target == null && enemy.symbolType == type && Alive (enemy, hits)) {
							target = enemy;
							bonus *= 2;
						}
					}
					if (target == null) {
						target = FrontEnemy (hits);
					}
					if (target != null) {
						bonus *= (float)userCard.getAttack () / Mathf.Max (1, target.getAttack ());
						hits [target] = (hits.ContainsKey (target) ? hits [target] : 0) + bonus;
					}
				}
				foreach (ItemScript t in line) {
					if (!cleared.Contains (t)) {
						cleared.Add (t);
					}
				}
			}
			Clear (cleared);
		}
		foreach (KeyValuePair<CardObj, float> hit in hits) {
			hit.Key.Hit (hit.Value);
		}
		if (heal > 0) {
			userCard.Heal (heal);
		}
	}

	bool Alive (CardObj enemy, Dictionary<CardObj, float> hits) {
		return !enemy.healthDeath && (hits == null || !hits.ContainsKey (enemy) || enemy.getMatch3Amount (hits [enemy], true) < enemy.health);
	}

	CardObj FrontEnemy (Dictionary<CardObj, float> hits) {
		foreach (CardObj enemy in enemyCards) {
			if (Alive (enemy, hits)) {
				return enemy;
			}
		}
		return null;
	}

	/// <summary>
	/// Every horizontal and vertical run of three or more equal symbols.
	/// </summary>
	List<List<ItemScript>> FindMatches () {
		List<List<ItemScript>> lines = new List<List<ItemScript>> ();
		for (int pass = 0; pass < 2; pass++) {
			int outer = pass == 0 ? rows : cols, inner = pass == 0 ? cols : rows;
			for (int o = 0; o < outer; o++) {
				List<ItemScript> run = new List<ItemScript> ();
				for (int n = 0; n <= inner; n++) {
					ItemScript t = n < inner ? (pass == 0 ? tiles [n, o] : tiles [o, n]) : null;
					if (t != null && run.Count > 0 && run [0].type == t.type) {
						run.Add (t);
						continue;
					}
					if (run.Count >= 3) {
						lines.Add (run);
					}
					run = new List<ItemScript> ();
					if (t != null) {
						run.Add (t);
					}
				}
			}
		}
		return lines;
	}

	/// <summary>
	/// Removes the tiles, lets the columns fall and drops new symbols in from above.
	/// </summary>
	void Clear (List<ItemScript> cleared) {
		foreach (ItemScript t in cleared) {
			tiles [t.i, t.j] = null;
			Destroy (t.gameObject);
		}
		for (int x = 0; x < cols; x++) {
			int write = rows - 1;
			for (int y = rows - 1; y >= 0; y--) {
				if (tiles [x, y] != null) {
					ItemScript t = tiles [x, y];
					tiles [x, y] = null;
					tiles [x, write] = t;
					t.UpdatePositionTo (write);
					write--;
				}
			}
			for (int y = write; y >= 0; y--) {
				tiles [x, y] = NewTile (x, y, startPosVec.y + cellHeight * (write - y + 1));
				SetType (tiles [x, y], symbols [Random.Range (0, symbols.Count)]);
			}
		}
	}

	/// <summary>
	/// A swap of neighbours that makes a line, or null when the board has none.
	/// </summary>
	ItemScript[] FindMove () {
		for (int x = 0; x < cols; x++) {
			for (int y = 0; y < rows; y++) {
				for (int d = 0; d < 2; d++) {
					int x2 = x + 1 - d, y2 = y + d;
					if (x2 >= cols || y2 >= rows) {
						continue;
					}
					ItemScript a = tiles [x, y], b = tiles [x2, y2];
					int type = a.type;
					a.type = b.type;
					b.type = type;
					bool match = FindMatches ().Count > 0;
					b.type = a.type;
					a.type = type;
					if (match) {
						return new ItemScript[] { a, b };
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// After a while without a move, the two symbols of a possible move shake until the next tap.
	/// </summary>
	void ShowHint () {
		hintMove = FindMove ();
		if (hintMove != null) {
			canShake = true;
			StartCoroutine (hintMove [0].Shake ());
			StartCoroutine (hintMove [1].Shake ());
		}
	}

	/// <summary>
	/// Stops the hint at once and puts the shaken symbols back in their cells, so a move made
	/// right after does not fight the shake.
	/// </summary>
	public void StopTheBoard () {
		if (canShake) {
			StopAllCoroutines ();
			foreach (ItemScript t in hintMove) {
				t.transform.position = new Vector3 (startPosVec.x + cellHeight * t.i, startPosVec.y - cellHeight * t.j, startPosVec.z);
			}
		}
		canShake = false;
		idleTime = 0;
	}

	bool Busy () {
		foreach (ItemScript t in tiles) {
			if (t != null && t.dropping) {
				return true;
			}
		}
		List<CardObj> cards = new List<CardObj> (enemyCards);
		cards.Add (userCard);
		foreach (CardObj card in cards) {
			if (!card.deadAfterAlpha && (card.dropAmount != 0 || card.healAmount != 0)) {
				return true;
			}
		}
		return false;
	}

	public void ResetBoardState () {
		ResetSelection ();
		pendingPowerUp = p_none;
	}

	public void EnableDisableSymbol (bool enable) {
		symbolsEnabled = enable;
		backDrop.SetActive (!enable);
	}

	void CheckGameOver () {
		if (state == s_gameOver) {
			return;
		}
		if (userCard.deadAfterAlpha) {
			EnableGameOverLose ();
		} else if (int.Parse (enemyNumText.text) <= 0) {
			EnableGameOverWin ();
		}
	}

	public void UseHealPowerUp () {
		if (CanPlay () && HasPowerUp (true, 0)) {
			userCard.Heal (1);
			PowerUpUsed (true, 0, Values.al_powerUpUsed_Heal);
		}
	}

	public void UseDamagePowerUp () {
		List<CardObj> alive = enemyCards.FindAll (e => !e.healthDeath);
		if (CanPlay () && alive.Count > 0 && HasPowerUp (true, 1)) {
			alive [Random.Range (0, alive.Count)].Hit (2);
			PowerUpUsed (true, 1, Values.al_powerUpUsed_Damage);
		}
	}

	public void UseShufflePowerUp () {
		if (CanPlay () && HasPowerUp (false, 0)) {
			StopTheBoard ();
			RandomizeTypes ();
			PowerUpUsed (false, 0, Values.al_powerUpUsed_Shuffle);
		}
	}

	/// <summary>
	/// Hammer, bomb and switch are armed here and spent on the next taps.
	/// </summary>
	public void UseHammerPowerUp () {
		ArmPowerUp (p_hammer, 1);
	}

	public void UseBombPowerUp () {
		ArmPowerUp (p_bomb, 2);
	}

	public void UseSwitchPowerUp () {
		ArmPowerUp (p_switch, 3);
	}

	void ArmPowerUp (int powerUp, int index) {
		if (CanPlay () && HasPowerUp (false, index)) {
			ResetSelection ();
			pendingPowerUp = powerUp;
		}
	}

	bool HasPowerUp (bool isElite, int index) {
		List<int> owned = isElite ? player.m3ElitePowerUps : player.m3CommonPowerUps;
		if (index < owned.Count && owned [index] > 0) {
			return true;
		}
		powerUpMenu.OpenStoreMessage (isElite, isElite ? Values.match3ElitePowerUp [index] : Values.match3CommonPowerUp [index]);
		return false;
	}

	void PowerUpUsed (bool isElite, int index, string eventName) {
		player.CheckAndUpdateDailyQuest (Values.dq_usePowerUps, 1);
		if (isElite) {
			player.SubtractElitePowerups (index, 1, Values.miniGameType.match3);
		} else {
			player.SubtractCommonPowerups (index, 1, Values.miniGameType.match3);
		}
		Util.LogEvents (Values.al_usedPowerUp, new Dictionary<string, object> {
			{ "powerUpName", isElite ? Values.match3ElitePowerUp [index] : Values.match3CommonPowerUp [index] }
		});
		Util.LogEvents (eventName);
		if (TotalPowerUpUsed () == 10) {
			GameCenterUtil.ReportAchievement (Values.ach_powerupAndroid, 100);
		}
		powerUpMenu.UpdatePowerUpQuantity (isElite, index);
	}

	/// <summary>
	/// Counts one more power-up used in any mini-game and returns the running total.
	/// </summary>
	public static int TotalPowerUpUsed () {
		int total = PlayerPrefs.GetInt (Values.powerUpCount, 0) + 1;
		PlayerPrefs.SetInt (Values.powerUpCount, total);
		return total;
	}

	void EnableGameOverLose () {
		state = s_gameOver;
		StopTheBoard ();
		if (playerQuestData != null) {
			playerQuestData.numLoses++;
			playerQuestData.saveOrCreateServerObject (subLocationMeta.questMapObjectId);
		}
		// Losing pays half the silver and XP and no gold, as in the memory game.
		rewardWindow.init (subLocationMeta.rewardSilver / 2, 0, subLocationMeta.rewardXP / 2, true, null);
		player.CheckAndUpdateDailyQuest (Values.dq_playMatch3, 1);
		Util.LogEvents (Values.al_quest, new Dictionary<string, object> {
			{ "questResult", "L_M3_" + subLocationMeta.episode + "_" + subLocationMeta.locationName }
		});
		rewardWindow.setQuestResults (false, 0, restart, false, null, null);
	}

	void restart () {
		Util.loadScene (Values.scenes [Values.scn_match3]);
	}

	void EnableGameOverWin () {
		state = s_gameOver;
		StopTheBoard ();
		string item = null;
		// Stars come from the health the user's card has left: two thirds or more gives 3, a
		// third or more 2, otherwise 1.
		int rewardStars = userCard.health * 3 >= userCard.maxHealth * 2 ? 3 : (userCard.health * 3 >= userCard.maxHealth ? 2 : 1);
		if (playerQuestData != null) {
			if (playerQuestData.rewardsArray.Count < subLocationMeta.rewardsList.Count) {
				item = subLocationMeta.rewardsList [playerQuestData.rewardsArray.Count];
				playerQuestData.rewardsArray.Add (item);
			}
			if (rewardStars > playerQuestData.numStars) {
				playerQuestData.numStars = rewardStars;
			}
			playerQuestData.numWins++;
			playerQuestData.saveOrCreateServerObject (subLocationMeta.questMapObjectId);
		} else {
			Debug.Log ("playerQuestData=null. Player Quest data not saved.");
		}
		rewardWindow.init (subLocationMeta.rewardSilver, subLocationMeta.rewardGold, subLocationMeta.rewardXP, true, item);
		player.CheckAndUpdateDailyQuest (Values.dq_playMatch3, 1);
		player.CheckAndUpdateDailyQuest (Values.dq_winMatch3, 1);
		srvr.KiipSaveMoments (Values.kiipMomentWinGame, Values.kiipVal);
		Util.LogEvents (Values.al_quest, new Dictionary<string, object> {
			{ "questResult", "W_M3_" + subLocationMeta.episode + "_" + subLocationMeta.locationName }
		});
		// The tenth and every later win reports the achievement, as the memory game's count does.
		if (!PlayerPrefs.HasKey (Values.match3Count)) {
			PlayerPrefs.SetInt (Values.match3Count, 1);
		} else {
			int count = PlayerPrefs.GetInt (Values.match3Count);
			if (count == 10) {
				GameCenterUtil.ReportAchievement (Values.ach_match3Android, 100);
			} else if (count < 10) {
				PlayerPrefs.SetInt (Values.match3Count, count + 1);
			}
		}
		rewardWindow.setQuestResults (true, rewardStars, restart, false, null, null);
	}

	void UpdateBoardText () {
		string text = "moves " + moves + "  enemy hits in " + movesToAttack + (pendingPowerUp != p_none ? "  power-up armed: tap a symbol" : "") + "\n";
		text += "you " + CardText (userCard) + "\n";
		for (int e = 0; e < enemyCards.Count; e++) {
			text += "enemy " + e + " " + CardText (enemyCards [e]) + "\n";
		}
		for (int s = 0; s < symbols.Count; s++) {
			text += symbols [s] + "=" + Values.symbolNames [symbols [s]] + " ";
		}
		for (int y = 0; y < rows; y++) {
			text += "\nrow " + y + ":";
			for (int x = 0; x < cols; x++) {
				text += tiles [x, y] == selected && selected != null ? "[" + tiles [x, y].type + "]" : " " + tiles [x, y].type + " ";
			}
		}
		boardText.text = text;
	}

	static string CardText (CardObj card) {
		return (card.cardMeta != null ? card.cardMeta.name : "") + " hp " + Mathf.Max (card.health, 0) + "/" + card.maxHealth + " atk " + card.getAttack () + " symbol " + card.symbolType;
	}
}
