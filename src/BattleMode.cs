/*
 * Runs one battle as a state machine driven by Update. gameState waits in s_init until the server
 * data is ready; SetupBattle then builds both sides once and starts the player's turn. Every move,
 * whether from a touch, from Attack or from AIMove, goes through Act, which applies its effect and
 * sets s_resolving. Once Busy reports every card settled, EndAction clears the dead, checks both
 * bosses and hands the turn over. The poison map and the repositionCards flag carry effects from
 * an action into the next hand-off, and GameOver picks the PvP, quest-win or quest-loss reward
 * path.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The card battle: quests (PvE, the sub-location's opponents), PvP, revenge and tournament fights
/// (the opponent PVPServerData loaded) and card stealing (the same, plus my_player.chosenVictim).
/// Each side's avatar is its boss; up to fieldSize cards from the shuffled deck stand in front of
/// it and are refilled at the start of the side's turn. A turn is one action: a character hits a
/// target for its attack (double on a target of its own symbol), an ability card casts its ability,
/// an artifact boosts an own card; ability and artifact cards are used up. The boss can be hit
/// only when no character guards it, and the side whose boss dies loses.
/// </summary>
public class BattleMode : MonoBehaviour {
	public static bool canOpenMiniDetail = true;
	public static bool isMiniDetailOn;

	/// <summary>
	/// Holds one of the s_ values below; every check in this class compares against those fields by
	/// name.
	/// </summary>
	public int gameState;
	public int s_init = 0, s_playerTurn = 1, s_enemyTurn = 2, s_resolving = 3, s_gameOver = 4, s_help = 5;
	public int tutorialState;	// 0 while no tutorial runs
	/// <summary>
	/// t_idle is 1, so EndTutorial's test tutorialState &gt; t_idle holds only while t_intro or
	/// t_tutorialStats is showing.
	/// </summary>
	public int t_idle = 1, t_intro = 2, t_tutorialStats = 3;
	public bool helpPageOpened;
	/// <summary>
	/// Set when a card is used up or removed from the field; EndAction reads it, drops the dead
	/// cards and closes up the rows.
	/// </summary>
	public bool repositionCards;
	public CardObj cardMiniDetailObj { get; set; }
	public RewardsPF rewardWindow;
	public GenericMsgScr battleMessage;
	public Text battleText;
	/// <summary>
	/// Cards standing in front of each boss: Draw refills each row up to this count, and
	/// CardPosition centres the row on it.
	/// </summary>
	public int fieldSize = 3;
	/// <summary>
	/// Seconds a side waits at the start of its turn before AIMove may act; touches are not held
	/// back by it.
	/// </summary>
	public float turnDelay = 0.5f;

	/// <summary>
	/// deck holds the cards not yet drawn, taken from index 0; field holds the cards in play, and
	/// after EndAction each card's idx equals its list index.
	/// </summary>
	class Side {
		public List<CardObj> field = new List<CardObj> ();
		public List<CardData> deck = new List<CardData> ();
		public CardObj boss;
		public string name;
	}

	ServerData srvr;
	PlayerData player;
	SubLocationMeta subLocationMeta;
	PVPHistoryData opponent;
	ChosenVictimInfo victim;
	bool isPVP, isAIOn;
	Side me = new Side (), enemy = new Side (), actingSide;
	/// <summary>
	/// Damage a poisoned card takes at the start of each of its side's turns; an entry is dropped
	/// when EndAction removes that card.
	/// </summary>
	Dictionary<CardObj, int> poison = new Dictionary<CardObj, int> ();
	/// <summary>
	/// The state to restore when the help page closes.
	/// </summary>
	int prevState;
	float turnTimer;
	CardObj chosen;	// the own card touched, which acts on the next target touched

	string tutorialText1 = "this is a card battle. your avatar stands at the back, guarded by the cards in front of it. defeat the enemy avatar to win";
	string tutorialText2 = "hold a card to see its stats";
	string tutorialText3 = "now pick one of your cards and the enemy card to attack. the enemy avatar can only be hit when no character guards it";

	/// <summary>
	/// Touches are read before the turn timer, so the player may act at once, while the timer only
	/// delays AI moves, both the enemy's and auto-play's.
	/// </summary>
	void Update () {
		if (gameState == s_init) {
			if (Values.serverInitComplete ()) {
				SetupBattle ();
			}
			return;
		}
		// prevState is stored only on entering s_help, so returnToPrevState restores the state
		// from before help opened.
		if (helpPageOpened && gameState != s_help) {
			prevState = gameState;
			gameState = s_help;
		}
		UpdateBattleText ();
		if (gameState == s_help || gameState == s_gameOver || Busy ()) {
			return;
		}
		// Reached only once Busy is false, so the turn passes after hit, heal, boost and move
		// animations finish.
		if (gameState == s_resolving) {
			EndAction ();
		} else if (gameState == s_playerTurn && Util.handleTouch ()) {
			Touched ();
		} else if (turnTimer > 0) {
			turnTimer -= Time.deltaTime;
		} else if (gameState == s_enemyTurn) {
			AIMove (enemy);
		} else if (gameState == s_playerTurn && isAIOn) {
			AIMove (me);
		}
	}

	void SetupBattle () {
		srvr = ServerData.Instance;
		player = srvr.my_player;
		isPVP = Values.isBattlePVP;
		victim = isPVP ? player.chosenVictim : null;
		opponent = srvr.pvpServerData.pvpOpponentData;
		if (GameObject.Find ("musicObj") != null) {
			GameObject.Find ("musicObj").GetComponent<GameMusic> ().StartMusic (Values.musicNames.grandGuinol);
		}

		me.name = player.username;
		CardData myAvatar = player.getAvatar ();
		// With no avatar set, the first card that is neither an ability nor an artifact becomes
		// the avatar; every other card goes into the deck.
		foreach (KeyValuePair<string, CardData> kvp in player.myDeck.Cards) {
			if (myAvatar == null && kvp.Value.cardMeta.type != Values.c_ability && kvp.Value.cardMeta.type != Values.c_backup) {
				myAvatar = kvp.Value;
			} else if (kvp.Value != myAvatar) {
				me.deck.Add (kvp.Value);
			}
		}

		// An empty or all-ability deck still gets a boss: the first active character meta.
		if (myAvatar == null) {
			myAvatar = MetaCard (srvr.activeCharCardMetas [0]);
		}

		CardData enemyAvatar = null;
		if (isPVP) {
			enemy.name = opponent.targetName;
			// Cards whose meta is unknown are skipped; the first card matching targetPlayerCardId
			// becomes the boss.
			foreach (CardData cd in opponent.enemyDeckCardData) {
				if (!srvr.cardsMetaList.ContainsKey (cd.cardMetaId)) {
					continue;
				}
				if (enemyAvatar == null && cd.cardDataObjectId == opponent.targetPlayerCardId) {
					enemyAvatar = cd;
				} else {
					enemy.deck.Add (cd);
				}
			}
			if (enemyAvatar == null && opponent.targetMetaId != null && srvr.cardsMetaList.ContainsKey (opponent.targetMetaId)) {
				enemyAvatar = MetaCard (srvr.cardsMetaList [opponent.targetMetaId]);
			}
		} else {
			subLocationMeta = srvr.getCurSubLocation ();
			enemy.name = subLocationMeta.subLocationName;
			// The quest's opponents make the enemy deck; pveOpponent, or else the last opponent,
			// is its boss.
			List<string> ids = new List<string> (subLocationMeta.opponentMetaIdList);
			// Example: opponents [A, B, C] with no pveOpponent give boss C and deck A, B. Remove
			// takes out only the first match, so a duplicated boss id leaves a copy in the deck; a
			// null bossId removes nothing.
			string bossId = !string.IsNullOrEmpty (subLocationMeta.pveOpponent) ? subLocationMeta.pveOpponent : (ids.Count > 0 ? ids [ids.Count - 1] : null);
			ids.Remove (bossId);
			foreach (string id in ids) {
				if (srvr.cardsMetaList.ContainsKey (id)) {
					enemy.deck.Add (MetaCard (srvr.cardsMetaList [id]));
				}
			}
			if (bossId != null && srvr.cardsMetaList.ContainsKey (bossId)) {
				enemyAvatar = MetaCard (srvr.cardsMetaList [bossId]);
			}
			Util.LogEvents (Values.al_quest, new Dictionary<string, object> {
				{ "questResult", "S_B_" + subLocationMeta.episode + "_" + subLocationMeta.locationName }
			});
		}
		// Both PvP and quest fall back to a random active character meta as boss.
		if (enemyAvatar == null) {
			enemyAvatar = MetaCard (srvr.activeCharCardMetas [Random.Range (0, srvr.activeCharCardMetas.Count)]);
		}

		me.boss = NewCard (myAvatar, me, -1);
		enemy.boss = NewCard (enemyAvatar, enemy, -1);
		ShuffleDeck (me);
		ShuffleDeck (enemy);
		// Only the enemy row is drawn here; StartTurn(me) below draws the player's row.
		Draw (enemy);

		// The first message's OK shows the stats hint only if the tutorial is still at t_intro;
		// checkTutorialStatsComplete then shows the third text.
		if (player.getTutorialState () == player.t_pvpAttacked || Values.replayTutorial) {
			Values.replayTutorial = false;
			tutorialState = t_intro;
			battleMessage.init (tutorialText1, "OK", delegate {
				if (tutorialState == t_intro) {
					tutorialState = t_tutorialStats;
					battleMessage.init (tutorialText2);
				}
			});
		}
		StartTurn (me);
	}

	// A card of the given meta at level 1, stage 1, as a quest opponent fights with (also Match3Mode's).
	public static CardData MetaCard (CardMeta meta) {
		CardData cd = new CardData ();
		cd.cardMeta = meta;
		cd.cardMetaId = meta.objectID;
		cd.name = meta.name;
		cd.attack = meta.attack;
		cd.defense = meta.defense;
		cd.level = 1;
		cd.stage = 1;
		return cd;
	}

	/// <summary>
	/// An idx of -1 makes the boss; the other fields are set before init, and artifacts use their
	/// own prefab.
	/// </summary>
	CardObj NewCard (CardData data, Side side, int idx) {
		GameObject prefab = (GameObject)Resources.Load (data.cardMeta.type == Values.c_backup ? "Prefabs/artifactCardObj" : "Prefabs/cardObj");
		CardObj card = ((GameObject)Instantiate (prefab)).GetComponent<CardObj> ();
		card.bm = this;
		card.m3 = null;
		card.userCard = side == me;
		card.idx = idx;
		card.isBossCard = idx < 0;
		card.name = (side == me ? "my" : "enemy") + (idx < 0 ? "Boss" : "Card" + idx);
		card.transform.position = CardPosition (side, idx);
		card.init (data);
		return card;
	}

	Vector3 CardPosition (Side side, int idx) {
		// Example with fieldSize 3: slots 0, 1, 2 sit at x -2.2, 0, 2.2, at y -1.5 for the player
		// and 1.5 for the enemy; the player's boss stands at (6, -3.5), the enemy's at (-6, 3.5).
		float y = side == me ? -1 : 1;
		if (idx < 0) {
			return new Vector3 (-6f * y, 3.5f * y, 0);
		}
		return new Vector3 ((idx - (fieldSize - 1) / 2f) * 2.2f, 1.5f * y, 0);
	}

	void ShuffleDeck (Side side) {
		// A Fisher-Yates shuffle; Random.Range with int bounds excludes the maximum, so j runs
		// from 0 to i.
		for (int i = side.deck.Count - 1; i > 0; i--) {
			int j = Random.Range (0, i + 1);
			CardData cd = side.deck [i];
			side.deck [i] = side.deck [j];
			side.deck [j] = cd;
		}
	}

	void Draw (Side side) {
		// Each drawn card takes idx field.Count, the next free slot; drawing stops early when the
		// deck runs out.
		while (side.field.Count < fieldSize && side.deck.Count > 0) {
			side.field.Add (NewCard (side.deck [0], side, side.field.Count));
			side.deck.RemoveAt (0);
		}
	}

	static bool Alive (CardObj card) {
		// A missing card and a card marked healthDeath both count as dead.
		return card != null && !card.healthDeath;
	}

	List<CardObj> Cards (Side side) {
		// The side's living field cards, plus its boss if alive, used for own-side effects and
		// turn starts.
		List<CardObj> cards = side.field.FindAll (Alive);
		if (Alive (side.boss)) {
			cards.Add (side.boss);
		}
		return cards;
	}

	/// <summary>
	/// What the other side may aim at: its living field cards, and its boss once no character
	/// stands in front of it.
	/// </summary>
	List<CardObj> Targets (Side side) {
		List<CardObj> targets = side.field.FindAll (Alive);
		// Any living character on the field guards the boss; a row of only ability or artifact
		// cards leaves it open.
		if (!targets.Exists (c => c.category == Values.c_singular) && Alive (side.boss)) {
			targets.Add (side.boss);
		}
		return targets;
	}

	Side Other (Side side) {
		return side == me ? enemy : me;
	}

	bool Busy () {
		List<CardObj> cards = new List<CardObj> (me.field);
		cards.AddRange (enemy.field);
		cards.Add (me.boss);
		cards.Add (enemy.boss);
		foreach (CardObj card in cards) {
			// Cards marked deadAfterAlpha are ignored, so a fading card does not hold up the turn.
			if (card != null && !card.deadAfterAlpha && (card.dropAmount != 0 || card.healAmount != 0 || card.attackBoostState != 0 || card.moving)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The player's move: the card at myCardIndex in the player's row (-1 = the player's avatar)
	/// acts on the card at enemyCardIndex in the enemy row (-1 = the enemy avatar).
	/// </summary>
	public void Attack (int myCardIndex, int enemyCardIndex) {
		if (gameState != s_playerTurn || Busy () || isInHelpState ()) {
			Debug.Log ("Battle: it is not your move now");
			return;
		}
		// An index past the row gives null, which Alive rejects; a null target is never in
		// Targets.
		CardObj card = myCardIndex < 0 ? me.boss : (myCardIndex < me.field.Count ? me.field [myCardIndex] : null);
		CardObj target = enemyCardIndex < 0 ? enemy.boss : (enemyCardIndex < enemy.field.Count ? enemy.field [enemyCardIndex] : null);
		if (!Alive (card) || !card.allowedToAttack || !Targets (enemy).Contains (target)) {
			Debug.Log ("Battle: that card cannot act on that target");
			return;
		}
		EndTutorial ();
		Act (me, card, target);
	}

	// The player's move by touch, read as Quests.Update reads touches: an own card, then its target.
	void Touched () {
		RaycastHit hit;
		// Touching an own card selects it; touching any other card sends the selection's attack by
		// idx, so a boss's idx of -1 maps to that boss. The selection is cleared even if Attack
		// refuses the move.
		CardObj card = Util.checkForHit (out hit, 40) ? hit.transform.GetComponent<CardObj> () : null;
		if (card != null && card.userCard) {
			chosen = card;
		} else if (card != null && chosen != null) {
			Attack (chosen.idx, card.idx);
			chosen = null;
		}
	}

	void EndTutorial () {
		if (tutorialState > t_idle) {
			tutorialState = t_idle;
			battleMessage.close ();
		}
	}

	/// <summary>
	/// Turns auto-play of the player's turns on or off (not in tournaments when that is disabled).
	/// </summary>
	public void handleAIButton () {
		// A tourId above -1 marks a tournament fight.
		if (gameState == s_gameOver || (isPVP && opponent.tourId > -1 && Values.AIForTournamentDisabled)) {
			return;
		}
		isAIOn = !isAIOn;
		if (isAIOn) {
			EndTutorial ();
			Util.LogEvents (Values.al_AIbattleOn);
		}
	}

	void AIMove (Side side) {
		List<CardObj> ready = Cards (side).FindAll (c => c.allowedToAttack);
		List<CardObj> targets = Targets (Other (side));
		// With nothing able to act or nothing to aim at, the turn passes through s_resolving with
		// no action.
		if (ready.Count == 0 || targets.Count == 0) {
			actingSide = side;
			gameState = s_resolving;
			return;
		}
		// Ability and artifact cards are used as soon as they come; otherwise the strongest card
		// hits the weakest target.
		CardObj card = ready.Find (c => c.category != Values.c_singular);
		if (card == null) {
			// Sorts by attack, highest first; below, targets sort by health, lowest first, so
			// targets with 5 and 2 health put the 2 first.
			ready.Sort ((a, b) => b.getAttack () - a.getAttack ());
			card = ready [0];
		}
		targets.Sort ((a, b) => a.health - b.health);
		Act (side, card, targets [0]);
	}

	void Act (Side side, CardObj card, CardObj target) {
		Side other = Other (side);
		// An artifact with zero attack uses its health as the heal amount; every other card uses
		// its attack. Example: an artifact with attack 0 and health 4 heals the weakest own
		// character by 4.
		int value = card.category == Values.c_backup && card.getAttack () == 0 ? card.health : card.getAttack ();
		if (card.category == Values.c_ability) {
			UseAbility (side, other, card.abilityType, value, target);
			Util.LogEvents (Values.al_abilityCard, new Dictionary<string, object> { { "ability", card.abilityType } });
			UseUp (card);
		} else if (card.category == Values.c_backup) {
			if (card.getAttack () > 0) {
				Strongest (side).AttackBoost (value);
			} else {
				Weakest (side).Heal (value);
			}
			UseUp (card);
		} else {
			// A character hitting a target of its own symbol doubles the damage: attack 3 hits for
			// 6.
			Hit (target, value * (card.symbolType == target.symbolType ? 2 : 1));
		}
		// EndAction passes the turn to the side opposite this one.
		actingSide = side;
		gameState = s_resolving;
	}

	void UseAbility (Side side, Side other, int ability, int value, CardObj target) {
		if (ability == Values.a_addAttack) {
			Strongest (side).AttackBoost (value);
		} else if (ability == Values.a_addHealth) {
			Weakest (side).Heal (value);
		} else if (ability == Values.a_healthAll) {
			foreach (CardObj c in Cards (side)) {
				c.Heal (value);
			}
		} else if (ability == Values.a_changeSymbol) {
			// The strongest own card takes the target's symbol, so its hits on it count double.
			Strongest (side).symbolType = target.symbolType;
			Strongest (side).symbol.GetComponent<SpriteRenderer> ().sprite = target.symbol.GetComponent<SpriteRenderer> ().sprite;
		} else if (ability == Values.a_blood_decreaseAttack) {
			// The cut is capped at the target's attack, so attack 2 hit with value 5 drops by 2
			// and ends at zero.
			target.AttackBoost (-Mathf.Min (value, target.getAttack ()));
		} else if (ability == Values.a_bloodAll_decreaseAttack) {
			foreach (CardObj c in other.field.FindAll (Alive)) {
				c.AttackBoost (-Mathf.Min (value, c.getAttack ()));
			}
		} else if (ability == Values.a_death) {
			// On a field card the hit equals its health, killing it outright; a boss takes only
			// the value.
			Hit (target, target.isBossCard ? value : target.health);
		} else if (ability == Values.a_attackBoss) {
			Hit (other.boss, value);
		} else if (ability == Values.a_freeze) {
			Freeze (target);
		} else if (ability == Values.a_freezeAll) {
			foreach (CardObj c in other.field.FindAll (Alive)) {
				Freeze (c);
			}
		} else if (ability == Values.a_fireAll_decreaseHealth) {
			foreach (CardObj c in other.field.FindAll (Alive)) {
				Hit (c, value);
			}
		} else if (ability == Values.a_poison) {
			// A poisoned card also loses half the value at the start of each of its side's turns.
			Hit (target, value);
			// Integer halving with a floor of 1: value 5 poisons for 2 per turn, value 1 for 1.
			poison [target] = Mathf.Max (1, value / 2);
		} else if (ability == Values.a_removeCard && !target.isBossCard) {
			// The card goes back under its owner's deck.
			other.field.Remove (target);
			other.deck.Add (target.cardData);
			Destroy (target.gameObject);
			repositionCards = true;
		} else {
			Hit (target, value);
		}
	}

	CardObj Strongest (Side side) {
		// Falls back to the boss when the side has no living character.
		List<CardObj> cards = Cards (side).FindAll (c => c.category == Values.c_singular);
		cards.Sort ((a, b) => b.getAttack () - a.getAttack ());
		return cards.Count > 0 ? cards [0] : side.boss;
	}

	CardObj Weakest (Side side) {
		List<CardObj> cards = Cards (side).FindAll (c => c.category == Values.c_singular);
		// Compares health fractions by cross-multiplying, with no division: 2/10 against 3/5 gives
		// 2*5 - 3*10 = -20, so the 20% card sorts first.
		cards.Sort ((a, b) => a.health * b.maxHealth - b.health * a.maxHealth);
		return cards.Count > 0 ? cards [0] : side.boss;
	}

	void Hit (CardObj target, int amount) {
		target.Hit (amount);
		// Spawns the rising hit number at the target's position.
		target.hitAmtObj = ((GameObject)Instantiate (Resources.Load ("Prefabs/HitRising"), target.transform.position, Quaternion.identity)).GetComponent<HitRising> ();
		target.hitAmtObj.init (amount);
	}

	void Freeze (CardObj card) {
		card.isFrozen = true;
		// Only the frozen card's own turn starts count this down: 2 then 1 keeps it idle for its
		// next turn, and 1 then 0 thaws it the turn after.
		card.frozenTurn = 2;
		card.freeze.GetComponent<Renderer> ().enabled = true;
		card.setAllowedToAttack (false);
	}

	void UseUp (CardObj card) {
		// Flags repositionCards so EndAction clears the used card and re-lays the row.
		card.setToDead ();
		repositionCards = true;
	}

	/// <summary>
	/// Runs once every card has finished moving: clears the dead, checks the bosses, then hands the
	/// turn over.
	/// </summary>
	void EndAction () {
		if (repositionCards) {
			repositionCards = false;
			foreach (Side side in new[] { me, enemy }) {
				// Dead cards leave the field and the poison map; the survivors are then
				// renumbered, renamed and moved so idx, name and position follow list order.
				foreach (CardObj dead in side.field.FindAll (c => c.healthDeath)) {
					side.field.Remove (dead);
					poison.Remove (dead);
					Destroy (dead.gameObject);
				}
				for (int i = 0; i < side.field.Count; i++) {
					side.field [i].idx = i;
					side.field [i].name = (side == me ? "myCard" : "enemyCard") + i;
					side.field [i].moveToPosition (CardPosition (side, i));
				}
			}
		}
		// The enemy boss is checked first, so if both bosses die in one action the player wins.
		if (!Alive (enemy.boss)) {
			GameOver (true);
		} else if (!Alive (me.boss)) {
			GameOver (false);
		} else {
			StartTurn (Other (actingSide));
		}
	}

	void StartTurn (Side side) {
		Draw (side);
		foreach (CardObj card in Cards (side)) {
			// Thaws frozen cards, then lets every unfrozen card act; only the player's own cards
			// show the ready mark.
			if (card.isFrozen && --card.frozenTurn <= 0) {
				card.isFrozen = false;
				card.unFreeze = true;
			}
			card.setAllowedToAttack (!card.isFrozen);
			card.showAllowedToAttack (side == me);
			if (poison.ContainsKey (card)) {
				// Poison hits through card.Hit directly, without the rising number, at every turn
				// start until the card is removed.
				card.Hit (poison [card]);
			}
		}
		foreach (CardObj card in Cards (Other (side))) {
			card.showAllowedToAttack (false);
		}
		gameState = side == me ? s_playerTurn : s_enemyTurn;
		turnTimer = turnDelay;
	}

	void GameOver (bool won) {
		gameState = s_gameOver;
		isAIOn = false;
		// Example with maxHealth 30: a boss left with 20 or more earns 3 stars, 10 to 19 earns 2,
		// less earns 1; a loss earns 0.
		int stars = !won ? 0 : (me.boss.health * 3 >= me.boss.maxHealth * 2 ? 3 : (me.boss.health * 3 >= me.boss.maxHealth ? 2 : 1));
		Util.LogEvents (Values.al_battle, new Dictionary<string, object> { { "won", won }, { "pvp", isPVP } });
		// A won tutorial battle moves the tutorial on to the store step; a lost one is fought again.
		if (won && player.getTutorialState () == player.t_pvpAttacked) {
			player.setTutorialState (player.t_store);
		}
		if (isPVP) {
			PVPGameOver (won, stars);
		} else if (won) {
			EnableGameOverWin (stars);
		} else {
			EnableGameOverLose ();
		}
	}

	/// <summary>
	/// PvP, revenge, tournament and stealing end here; the reward window records the result in
	/// the PvP history when it closes.
	/// </summary>
	void PVPGameOver (bool won, int stars) {
		player.CheckAndUpdateDailyQuest (Values.dq_playPVP, 1);
		if (won) {
			player.CheckAndUpdateDailyQuest (Values.dq_winPVP, 1);
			player.totalPVPWins++;
			GameCenterUtil.ReportAchievement (Values.ach_attackplayerAndroid, 100);
			if (player.totalPVPWins == 5) {
				GameCenterUtil.ReportAchievement (Values.ach_attack5timesAndroid, 100);
			}
			// The opponent's extra silver, gold and XP add to the fixed PvP rewards.
			int silver = Values.pvpRewardSilver + opponent.extraSilver;
			int gold = Values.pvpRewardGold + opponent.extraGold;
			int xp = Values.questPVPXP + opponent.extraXP;
			// A steal stores the chosen card on the opponent data before the reward window shows
			// it.
			if (victim != null) {
				opponent.stolenCard = victim.chosenCard;
				rewardWindow.initStealing (silver, gold, xp, true, victim.chosenCard, stars);
			} else {
				rewardWindow.init (silver, gold, xp, true);
			}
		} else {
			// A lost PvP fight still pays the loss rewards and half the PvP XP.
			rewardWindow.init (Values.pvpLossSilver, Values.pvpLossGold, Values.questPVPXP / 2, true);
		}
		rewardWindow.setQuestResults (won, stars, null, true, null, null);
	}

	/// <summary>
	/// Handed to the reward window as its retry action for quests.
	/// </summary>
	void restart () {
		Util.loadBattleScene (false);
	}

	void EnableGameOverLose () {
		PlayerQuestData playerQuestData = QuestData ();
		if (playerQuestData != null) {
			playerQuestData.numLoses++;
			playerQuestData.saveOrCreateServerObject (subLocationMeta.questMapObjectId);
		}
		// A lost quest pays half the silver and XP and no gold.
		rewardWindow.init (subLocationMeta.rewardSilver / 2, 0, subLocationMeta.rewardXP / 2, true);
		player.CheckAndUpdateDailyQuest (Values.dq_playBattle, 1);
		Util.LogEvents (Values.al_quest, new Dictionary<string, object> {
			{ "questResult", "L_B_" + subLocationMeta.episode + "_" + subLocationMeta.locationName }
		});
		rewardWindow.setQuestResults (false, 0, restart, false, null, null);
	}

	void EnableGameOverWin (int stars) {
		PlayerQuestData playerQuestData = QuestData ();
		string item = null;
		if (playerQuestData != null) {
			// Rewards go out one per win in list order: with one of three already given, this win
			// adds the second; once all are given, item stays null.
			if (playerQuestData.rewardsArray.Count < subLocationMeta.rewardsList.Count) {
				item = subLocationMeta.rewardsList [playerQuestData.rewardsArray.Count];
				playerQuestData.rewardsArray.Add (item);
			}
			// Keeps the best star count reached on this quest.
			if (stars > playerQuestData.numStars) {
				playerQuestData.numStars = stars;
			}
			playerQuestData.numWins++;
			playerQuestData.saveOrCreateServerObject (subLocationMeta.questMapObjectId);
		} else {
			Debug.Log ("playerQuestData=null. Player Quest data not saved.");
		}
		rewardWindow.init (subLocationMeta.rewardSilver, subLocationMeta.rewardGold, subLocationMeta.rewardXP, true, item);
		player.CheckAndUpdateDailyQuest (Values.dq_playBattle, 1);
		player.CheckAndUpdateDailyQuest (Values.dq_winBattle, 1);
		srvr.KiipSaveMoments (Values.kiipMomentWinGame, Values.kiipVal);
		GameCenterUtil.ReportAchievement (Values.ach_bossbattleAndroid, 100);
		Util.LogEvents (Values.al_quest, new Dictionary<string, object> {
			{ "questResult", "W_B_" + subLocationMeta.episode + "_" + subLocationMeta.locationName }
		});
		rewardWindow.setQuestResults (true, stars, restart, false, null, null);
	}

	PlayerQuestData QuestData () {
		// Null when the player has no record for this quest, which the callers check.
		return player.questsDict.ContainsKey (subLocationMeta.questMapObjectId) ? player.questsDict [subLocationMeta.questMapObjectId] : null;
	}

	public void checkTutorialStatsComplete () {
		if (tutorialState == t_tutorialStats) {
			tutorialState = t_idle;
			battleMessage.init (tutorialText3, "OK");
		}
	}

	public bool isInHelpState () {
		return helpPageOpened || gameState == s_help;
	}

	public void returnToPrevState () {
		helpPageOpened = false;
		if (gameState == s_help) {
			gameState = prevState;
		}
	}

	void UpdateBattleText () {
		// Rebuilt every frame after init; the game-over line reads the outcome from whether the
		// player's boss is alive.
		string text = (gameState == s_gameOver ? "game over: " + (Alive (me.boss) ? "you won" : "you lost") : (gameState == s_playerTurn ? "your turn" : "enemy turn")) + (isAIOn ? "  (auto)" : "") + "\n";
		text += "enemy " + enemy.name + " (deck " + enemy.deck.Count + ")\n  boss: " + CardText (enemy.boss) + "\n";
		for (int i = 0; i < enemy.field.Count; i++) {
			text += "  " + i + ": " + CardText (enemy.field [i]) + "\n";
		}
		text += "you " + me.name + " (deck " + me.deck.Count + ")\n";
		for (int i = 0; i < me.field.Count; i++) {
			text += "  " + i + ": " + CardText (me.field [i]) + "\n";
		}
		text += "  boss: " + CardText (me.boss);
		battleText.text = text;
	}

	static string CardText (CardObj card) {
		// abilityType is 1-based into abilityNames; a value outside that range shows as the bare
		// number, and health displays no lower than 0.
		string kind = card.category == Values.c_ability ? " ability " + (card.abilityType > 0 && card.abilityType <= Values.abilityNames.Count ? Values.abilityNames [card.abilityType - 1] : "" + card.abilityType)
			: (card.category == Values.c_backup ? " artifact" : "");
		return card.cardMeta.name + kind + " hp " + Mathf.Max (card.health, 0) + "/" + card.maxHealth + " atk " + card.getAttack () + " symbol " + card.symbolType
			+ (card.isFrozen ? " frozen" : "") + (card.healthDeath ? " dead" : "");
	}
}
