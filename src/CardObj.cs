using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using System;

/// <summary>
/// Drives one card's display: art, symbol, attack and health text, health bars, and per-frame
/// animations. The attack value lives only in attackText, so getAttack reads the number back from
/// the shown text.
/// </summary>
public class CardObj : MonoBehaviour {

	/// <summary>
	/// Real cards overwrite this with their starting health in init. Fake cards keep it as their
	/// full health.
	/// </summary>
	public int maxHealth = 100;

	public CardMeta cardMeta;		//Used to update the card's meta data
	public CardData cardData;		//Used to update the card's current altered state
	public int health;			//current card health
	public int dropAmount;		//This is the amount the defense bar will go down by when a card gets activated/attacked
	public int healAmount;		//Used to increment the defense bar
	private float barFullX;			//Original size for the def bar

	public GameObject smoke; 	//Death animation ref
	public GameObject barFill;	//For the red defense bar
	public GameObject barBack;	//For the grey defense bar's back
	public GameObject attackBack;//For the attack orange back
	public GameObject attack;	//For the attack value to be displayed
	public GameObject barFillExtra;	//For the yellow defense bar
	public GameObject healthIcon; //For heart defense
	public GameObject healthAmt;  //For heart amt
	public GameObject freeze;	//For marking a card as frozen or not
	public GameObject allowedToAttackObj;	//For marking a card as allowed to attack or not
	public GameObject symbol;	//The little icon on cards that represent card types or abilities
	public int idx;				//It's index on the cardmodule
	public int abilityType;		//Refer to Values.cs abilities
	public bool abilityIsAttack;//If the card's ability is allowed to attack first
	public int symbolType;		//Refer to Values.cs symbols
	public Match3Mode m3;
	public BattleMode bm;		//We do use this all the time
	public bool deadAfterAlpha;	//Does the card die after it fades to alpha = 0
	public AudioClip a_dead;	//Death sound clip
	public Sprite frontCard;	//We use this as a sort of buffer to flip ability cards
	public int category;
	public TextMesh attackText;	//reference to the 3d text mesh of the attack amt
	public TextMesh healthText;	//TextRef for defense amt
	public bool allowedToAttack;//Are we able to attack another card or activate an ability at the moment
	public bool healthDeath;	//If factors resulted in the card state becoming dead
	private Vector3 moveToPos;	//If we need to move the card, then we use this as a final position for lerping
	public bool moving;			//card movement flag

	public bool userCard;		//This card belongs to you or the enemy?
	public GameObject abilityParticle;	//Green circle that opens up and down when your ability is activated

	public int attackBoostAmt;	//used to display the attack boosting animation
	private Vector3 attackBackScale;//original orange back size
	private float attackScaleSpeed = 0.05f;//the increment and decrement speeds for orange back resizing
	public int attackBoostState;//flag to check if we're boosting attack, 1 = increment size, 2 = decrement
	private bool playSoundOnce = true;//turned off if the sound has already been played once

	public bool isClone;		//this is used for the card detail viewing system
	public bool unFreeze;		//this is used for the freeze animation after the 3 turns
	private bool runOnce = true;	//for the card detail viewing system
	public bool isBossCard;		//for battle mode if this is a boss card
	public bool isFrozen;		//if this card is frozen
	public int frozenTurn;		//we use this for tracking how many turns the card's been frozen
	public bool receivedBonus;	//if the card received ability bonuses during battle
	public HitRising hitAmtObj;	//the object that floats up
	public bool runOnceDead;	//to run the dead animation and play sound
	private float timer;			//a generic timer for card details

	public GameObject cardClone;

	void Start() {
	}

	public void init(CardData cardData) {
		this.cardData = cardData;
		if (cardData != null) {
			init (cardData.cardMeta, cardData.defense, cardData.attack);
		}
		else {
			init (null, 0, 0);
		}	
	}

	public void init(CardMeta cardMeta, int initHealth, int initAttack) {
		//Flag to check whether this card is fake or real
		if (cardMeta != null)   //REAL
		{
			this.cardMeta = cardMeta;	//assign meta data ref

			//instantiating images
			this.GetComponent<SpriteRenderer>().sprite = null;

			// cardData.stage counts from 1, and the sprite stage is clamped to 0..maxStage-1. A
			// missing cardData or a stage of 0 gives 0, and a stage above the maximum gives the
			// last stage.
			int allocatedStage = 0;
			if (cardData != null) {
				allocatedStage = cardData.stage-1;
			} else {
				allocatedStage = 0;
			}
				
			if (allocatedStage < 0) {
				allocatedStage = 0;
			} 
			if (allocatedStage > (Values.maxStage-1) ) {
				allocatedStage = Values.maxStage - 1;
			}
			cardMeta.loadImageToSprite(
				this.GetComponent<SpriteRenderer>(), null,
				allocatedStage

			);
            

            //determine the category that this card belongs to
            if (cardMeta.type == 4 || cardMeta.type == 5)
            {
				//these types are grouped together with singular
                category = Values.c_singular;
            }
            else {
				category = cardMeta.type;
			}

			if (category == Values.c_ability)
			{
				abilityType = cardMeta.abilityType;
			}
			else {
				abilityType = -1;
			}

			setAbilityIsAttackable();
			symbolType = (cardMeta.symbolType-1); //-1 for no symbol card
			//instantiating variables
			this.health = initHealth;
			// Full health for bar scaling is the starting health, so every bar starts full.
			maxHealth = (int)this.health;
		}
		else   //FAKE
		{
			// Fake cards keep the default maxHealth and category, and skip all the meta-driven
			// images and values below.
			health = maxHealth;
        }

		//instantiating child refs
		if (symbol == null)
		{
			symbol = transform.Find("symbol").gameObject;
		}

        // barFullX is captured only when barBack is looked up here. Every health bar scale below
        // is measured against it.
        if (category == Values.c_singular)  //gets defense bar
		{
			if (barBack == null)
			{
				barBack = transform.Find("bar").gameObject;

				if (barFillExtra == null)
				{
					barFillExtra = barBack.transform.Find("barFillExtra").gameObject;
				}

				if (barFill == null)
				{
					barFill = barBack.transform.Find("barFill").gameObject;
				}

				barFullX = barFill.transform.localScale.x;
			}
		}

		if (allowedToAttackObj == null)
		{
			// The marker starts hidden. Enemy cards destroy it, so later null checks skip it for
			// them.
			Transform allowed = transform.Find("allowedToAttack");
			if (allowed != null) {
				allowedToAttackObj = allowed.gameObject;
				allowedToAttackObj.GetComponent<Renderer>().enabled = false;
				if (!userCard)
				{
					Destroy(allowedToAttackObj);
				}
			}
		}

		if (freeze == null)
		{
			freeze = transform.Find("freeze").gameObject;
			freeze.GetComponent<Renderer>().enabled = false;
		}

		if (healthIcon == null)
		{
			Transform health = transform.Find("healthIcon");
			if (health != null) {
				healthIcon = health.gameObject;
                if (healthAmt == null)
				{
					healthAmt = healthIcon.transform.Find("healthAmt").gameObject;
					healthAmt.GetComponent<Renderer>().sortingOrder = -1;
					healthAmt.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer3;

					if (!isClone)
					{
						healthText = healthAmt.GetComponent<TextMesh>();
						healthText.text = "" + this.health;
					}
				}
			}
		}

		if (attackBack == null)
		{
			Transform back = transform.Find("attackBack");
			if (back != null) {
				attackBack = back.gameObject;
				attackBackScale = Util.CopyVec(attackBack.transform.localScale);
			
				if (attack == null)
				{
					attack = attackBack.transform.Find("attack").gameObject;
					attackText = attack.GetComponent<TextMesh>();
					if (!isClone)
					{
						// Placeholder from 51 to 99, because Range's int upper bound is exclusive.
						// Real cards overwrite it through setAttack below, so only fake cards keep
						// it.
						int atkamt = 51 + UnityEngine.Random.Range(0, 49);
						attackText.text = "" + atkamt;
					}
					attack.GetComponent<Renderer>().sortingOrder = -1;
					attack.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer3;
				}
			}
		}

		if (cardMeta != null) {
			//customizing the images from data supplied
			setAttack (initAttack);

			if (category != Values.c_ability)
            {
				//we won't there there will be sprites for symbols
				if (symbolType < 0 || symbolType >= Values.symbolNames.Length)
                {
					if (category != Values.c_ability) {
						Debug.Log ("Meta Data is invalid. Symbol type value=" + symbolType);
					}
					symbolType = 0;
				}
					
				Sprite sym = Resources.Load<Sprite> ("Sprites/Match3Symbols/i_" + Values.symbolNames [symbolType]);
				symbol.GetComponent<SpriteRenderer>().sprite = sym;
			}
			else
            {//ability
				// When one of an ability card's two stats is zero, the other stat is copied into
				// that slot, so both slots show the same number.
				if (initAttack == 0)
                {
					setAttack(initHealth);
				} else if (initHealth == 0) {
					setHealth(initAttack);
				}

				Sprite sym = null;
				sym = Resources.Load<Sprite> ("Sprites/Abilities/" + Values.abilitiesSymbols [abilityType]);
				symbol.GetComponent<SpriteRenderer>().sprite = sym;
			}
		}

		//hide display of defense and attack bars for backup cards
		if (category == Values.c_backup)
        {
			// Backup cards show a single stat: with zero health only attack stays, otherwise only
			// health stays.
			if (health == 0) {
				Destroy (healthIcon);
				Destroy (healthAmt);
			} else {
				Destroy (attackBack);
				Destroy (attack);
			}
		}

		// Re-arms the death sound so a card that is initialised again can play it.
		playSoundOnce = true;
	}

	/// <summary>
	/// Ability cards that should be able to do attack related behaviours
    /// Non-ability cards generally has attack behaviour
    /// Some not all.
	/// </summary>
	public void setAbilityIsAttackable() {
		// The four support abilities never count as attacks. Every other value does, including -1
		// for non-ability cards.
		if (abilityType == Values.a_healthAll || abilityType == Values.a_addHealth
		    || abilityType == Values.a_addAttack || abilityType == Values.a_changeSymbol)
        {

			abilityIsAttack = false;
		}
		else {
			abilityIsAttack = true;
		}
	}
		
	/// <summary>  
	/// Standard 60fps 
	/// faster = more clicking, less duration to wait
	/// slower = less clicking, more duration to wait
	/// </summary>
	private int rateOfIncrement(int value) {
		// The step scales with the remaining amount and frame time, with a floor of 1. For
		// example, 50 left at a deltaTime of 0.0167 gives 50 / 16.7 = 2 per frame.
		int rate = (int)(value / (Time.deltaTime * 1000));
		if (rate < 1) { //can't be less than 1
			rate = 1;
		}

		return rate;
	}

	void Update() {

		//if the card isn't completely transparent
		if (deadAfterAlpha == false) {
			//drop the defense bar of this card if any of the abilities were used against it
			if (dropAmount != 0) {
				// Health falls by rate each frame. Once it reaches 0, the card fades by 0.01 alpha
				// per frame (about 100 frames). dropAmount is no longer spent then, so this branch
				// keeps running until alpha reaches 0.
				if (currentAlpha > 0) {
					int rate = rateOfIncrement (dropAmount);
					setHealth ((health - rate));

					if (health <= 0) {//card has died
						setHealth (0);

						//play a sound if single card not siding card
						if (playSoundOnce) {
							playSoundOnce = false;
							if (a_dead != null) {
								AudioSource.PlayClipAtPoint (a_dead, transform.position);
							}
						}

						currentAlpha -= 0.01f;
						setAlpha (currentAlpha);

						//this is the smoke animation
						if (smoke == null) {
							smoke = Instantiate (Resources.Load ("Prefabs/smokeParticle")) as GameObject;
							smoke.transform.position = transform.position;
						}
					} 
					else {//death hasn't occured                        

						//this particular condition is for battle mode where the bar pushes out to the yellow health bar
						if (bm != null && health > maxHealth) {
							// Above maxHealth only the yellow bar shrinks. For example, maxHealth
							// 100 and health 150 scale it to half of barFullX.
							dropAmount -= rate;
							if (dropAmount < 0) {//can't be less than 0
								dropAmount = 0;
							}

							//reduce the size of the cards yellow health bar
							if (barFillExtra != null) {
								Vector3 scale = barFillExtra.transform.localScale;
								barFillExtra.transform.localScale = new Vector3 (barFullX * (health - maxHealth) / maxHealth, scale.y, scale.z);
							}

						} else { //default health amount

							dropAmount -= rate;
							if (dropAmount < 0) {//can't be less than 0
								dropAmount = 0;
							}

							//reduce the size of the cards red health bar
							if (barFill != null) {
								Vector3 scale = barFill.transform.localScale;
								barFill.transform.localScale = new Vector3 (barFullX * health / maxHealth, scale.y, scale.z);
							}

						}

					}

				} else if (currentAlpha <= 0) {//card has died.
					// deadAfterAlpha stops all further Update work for this card. The enemy count
					// is decremented by parsing its text, so that text must hold a plain integer.
					deadAfterAlpha = true;

					//Checks for win conditions and keeps track of amount of cards left for each person
					//Originally this is for match3
					if (m3 != null) {
						//this isn't our card check
						if (this != m3.userCard) {
							//Deduct the number of cards the enemy has by 1 (at the top)
							m3.enemyNumText.text = "" + (int.Parse (m3.enemyNumText.text) - 1);
						} 
						m3.checkGameState = true;
					}
				} //end of dying
			} //end of drop amount

			//this is used for receiving the health bonus for abilities
			else if (healAmount != 0) {		
				int rate = rateOfIncrement (healAmount);
				// Normal healing stops once health reaches maxHealth. Only battle mode may then
				// heal into the yellow bar, up to twice maxHealth. Any heal left over after that
				// is dropped.
				if (health < maxHealth) { //normal increment

					healAmount -= rate;
					if (healAmount < 0) {//cant be 0
						healAmount = 0;
					}

					setHealth ((health + rate));

					Vector3 scale = barFill.transform.localScale;
					barFill.transform.localScale = new Vector3 (barFullX * health / maxHealth, scale.y, scale.z);
				} 
				else {//special health increment
					if (bm != null) { //battle mode only
						if (health < maxHealth * 2) {

							healAmount -= rate;
							if (healAmount < 0) {//cant be 0
									healAmount = 0;
							}

							setHealth ((health + rate));

							if (barFillExtra != null) {
								Vector3 scale = barFillExtra.transform.localScale;
								barFillExtra.transform.localScale = new Vector3 (barFullX * (health - maxHealth) / maxHealth, scale.y, scale.z);
							}
						} else {
							healAmount = 0;
						}
					} else {
						healAmount = 0;
					}
				}
			} //end of heal amount

			//this portion is used for moving the cards in battle mode if there is movement on the card's other fields
			if (moving) {
				// Moves a fixed 0.1 units per frame, so speed follows frame rate. MoveTowards
				// lands exactly on the target, which lets the equality check end the move.
				transform.position = Vector3.MoveTowards (transform.position, moveToPos, 0.1f);
				if (transform.position == moveToPos) {
					moving = false;
				}
			}

			//this portion manages the attack display animation when boosting attack
			if (attackBoostState > 0)
            {
				// State 1 grows the orange back until it reaches 1.8 times its original scale,
				// then counts the attack text toward the boost by rate per frame. When
				// attackBoostAmt reaches 0, state 2 shrinks the back to its original scale.
				Vector3 attackBackSize = attackBack.transform.localScale;
                if (attackBoostState == 1)
                {
					
					if (attackBoostAmt > 0 || attackBoostAmt < 0) {    //this is the edit portion
						//boost size up to half a bit more
						if (attackBackSize.x < attackBackScale.x*1.8f) {
							attackBack.transform.localScale = Util.CopyVec (attackBackSize, 
								attackBackSize.x * attackScaleSpeed, 
								attackBackSize.y * attackScaleSpeed);

						} else {
							attackBack.transform.localScale = (attackBackScale*1.8f);

							//boosting attack value
							int rate;
							if (attackBoostAmt > 0) {
								rate = rateOfIncrement (attackBoostAmt);
								// Clamped so the last step lands exactly on the target instead of
								// overshooting it.
								if (attackBoostAmt < rate) {
									rate = attackBoostAmt;
								}
								setAttack (getAttack () + rate);
								attackBoostAmt -= rate;
							} else {
								rate = rateOfIncrement (-attackBoostAmt);
								if (-attackBoostAmt < rate) {
									rate = -attackBoostAmt;
								}

								attackBoostAmt += rate;
								setAttack (getAttack () - rate);	
							}

						}
					}else {
						attackBoostState ++;
					}

				} else if (attackBoostState == 2) {
					//bring the size back down
					if (attackBackSize.x > attackBackScale.x) {	
						attackBack.transform.localScale = Util.CopyVec(attackBackSize, 
							-attackBackSize.x * attackScaleSpeed, 
							-attackBackSize.y * attackScaleSpeed);

					} else {
						//haha it's finally over
						attackBack.transform.localScale = attackBackScale;
						attackBoostState = 0;

						// A backup card boosted down to 0 attack dies once the shrink animation
						// ends.
						if (category == Values.c_backup && getAttack() == 0) {//only backup cards have attack 1 and 0
							//if attack is 0 in backup card then this is our backup cards auto death
							setToDead();
						}
					}
				}
			}

			//used to update the freeze animation on the freeze card
			if (unFreeze) {
				// Fades the freeze overlay by 0.01 alpha per frame (about 100 frames), then hides
				// its renderer.
				if (freeze.GetComponent<Renderer>().material.color.a >= 0.01f) {
					freeze.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, (freeze.GetComponent<Renderer>().material.color.a - 0.01f));
				} else {
					unFreeze = false;
					freeze.GetComponent<Renderer>().enabled = false;
				}
			}
		}  //end of cardDeath checker
	}

	/// <summary>
	/// Used in battle mode for when the card wants to use it's ability.
    /// Hides attack display.
	/// </summary>
	public void disableAttack() {
		attackBack.GetComponent<Renderer>().enabled = false;
		attack.GetComponent<Renderer>().enabled = false;
	}

	/// <summary>
	/// Stores the raw value, which may go negative during a drop, but never displays less than 0.
	/// </summary>
	private void setHealth(int value) {
		health = value;
		if (healthText != null) {
			if (health >= 0) {  //cant be less than 0
				healthText.text = "" + health;
			} else {
				healthText.text = "0";
			}
		}
	}

	/// <summary>
	/// Only the text changes, and nothing else stores the attack. Without attackText the value is
	/// lost and getAttack returns 0.
	/// </summary>
	private void setAttack(int value) {
		if (attackText != null) {
			if (value >= 0) { //cant be less than 0
				attackText.text = "" + value;
			} else {
				attackText.text = "0";
			}
		}
	}

	public void setAllowedToAttack(bool value) {
		allowedToAttack = value;
		// Setting the flag to true does not show the marker; showAllowedToAttack does that.
		if (!value && allowedToAttackObj != null) {
			allowedToAttackObj.GetComponent<Renderer>().enabled = value;
		}
	}


	/// <summary>
    /// Shows which cards are allowed to attack
	/// </summary>
	public void showAllowedToAttack(bool stateShow) {
		if (allowedToAttackObj != null) {
			
			if (stateShow) {
				if (allowedToAttack) {
					allowedToAttackObj.GetComponent<Renderer>().enabled = true;
				} else {
					allowedToAttackObj.GetComponent<Renderer>().enabled = false;
				}
			} else {
				allowedToAttackObj.GetComponent<Renderer>().enabled = false;
			}
		}
	}
		

	public void moveToPosition(Vector3 pos) {
		moveToPos = pos;
		moving = true;

	}

	//Returns the current attack amt from text
	public int getAttack() {
		if (attackText != null) {
			// int.Parse throws on non-numeric text. setAttack only ever writes a number.
			return int.Parse (attackText.text);
		}
		return 0;
	}

	/// <summary>
    /// When this card is targetted with an ability
    /// </summary>
    /// <param name="hitBonus">Bonus based on number of matches</param>
	public void Hit(float hitBonus) {

		int amt;
		//Originally match3 is where I intended to use
		if (m3 != null) {
			amt = getMatch3Amount (hitBonus, true);
		} else {//we use this
			amt = (int)hitBonus;
		}
		// Replaces any drop still in progress instead of adding to it.
		dropAmount = amt;

		//if this is a card that is set to activate/deactivate
		//setting to die happens here
		if ((health - amt) <= 0) {
			// Death is decided here from the whole amount, before the bar has animated down.
			healthDeath = true;

			//battlemode is kind of special with the dying process.
			if (bm != null) {
				bm.repositionCards = true;
			}
		}
	}

	/// <summary>
	/// Used for what amount the card was hit by
    /// Used by match3
	/// </summary>
	public int getMatch3Amount(float hitBonus, bool isAttack) {
		// For example, with maxHealth 100 and hitBonus 2, an attack gives 50 and a heal gives 80.
		// The card with idx -1 always takes 33, whatever the bonus.
		if (isAttack) {
			if (idx == -1) {//the API card
				return (int)(maxHealth * 0.33f);
			} else {
				return (int)(maxHealth * 0.25f * hitBonus);
			}
		} else {
			return (int)(maxHealth * 0.4f * hitBonus);
		}

	}

	public void setToDead() {
		// A non-zero dropAmount with health 0 sends Update straight into the fade-out. The 2 only
		// needs to be non-zero.
		dropAmount = 2;
		health = 0;
		healthDeath = true;

	}

	/// <summary>
    /// When this card is targetted with a healing ability
    /// </summary>
    /// <param name="value">Amount to heal</param>
	public void Heal(float value) {
		//In battle mode we deal with the exact amount that was given
		//Originally healing is done with a different formula for match3 (used to be match3 only to heal)
		if (bm != null) {
			// Battle mode heals by the exact amount given. Other modes scale it through
			// getMatch3Amount.
			healAmount = (int)value;
		} else {//we use the default formula
			healAmount = getMatch3Amount(value, false);
		}
	}

	public void AttackBoost(float value) {
		// Starts the grow, count and shrink sequence in Update. A negative value counts the attack
		// down.
		attackBoostState = 1;
		attackBoostAmt = (int)value;
	}

	/// <summary>
	/// Push all card components to the front
    /// Sorting Layers are defined in Unity's <see cref="TagManager"/> inspector.
	/// </summary>
	public void pushToFront()
    {
        //rather than using a recusive call, we loop through all the children
        //found. by checking for child -> child (one deep only)

        foreach (Transform child in transform) {
			// Every child and grandchild needs a Renderer, or GetComponent returns null and this
			// throws. Deeper descendants are left untouched. Children sit one layer above the card
			// body.
			child.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer4;

			//go deeper into the child and bring it back a few layers back
			//array variables contain pre-defined sorting layer strings
			//(see tag manager inspector)
			foreach (Transform grandchild in child.transform) {
				grandchild.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer4;
			}
		}
		//parent object first layer
		GetComponent<Renderer>().sortingLayerName = Util.sortingLayer3;

	}

	public void pushToFrontX2() {
		foreach (Transform child in transform) {
			child.GetComponent<Renderer> ().sortingLayerName = Util.sortingLayer5;

			//go deeper into the child and bring it back a few layers back
			foreach (Transform grandchild in child.transform) {
				grandchild.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer5;
			}
		}
		//parent object first layer
		GetComponent<Renderer>().sortingLayerName = Util.sortingLayer4;
	}

	public void pushToFrontX3() {
		foreach (Transform child in transform) {
			child.GetComponent<Renderer> ().sortingLayerName = Util.sortingLayer6;

			//go deeper into the child and bring it back a few layers back
			foreach (Transform grandchild in child.transform) {
				grandchild.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer6;
			}
		}
		//parent object first layer
		GetComponent<Renderer>().sortingLayerName = Util.sortingLayer5;
	}

	/// <summary>
    /// Move the z pos of in front layer to 'amount' 
    /// </summary>
    /// <param name="amount"></param>
	public void changeSortingOrder(int amount) {
        //rather than using a recusive call, we loop through all the children
        //found. by checking for child -> child (one deep only)
        foreach (Transform child in transform)
        {
            child.GetComponent<Renderer>().sortingOrder += amount;

			//go deeper into the child and bring it back a few layers back
			//array variables contain pre-defined sorting layer strings
			//(see tag manager inspector)
			foreach (Transform grandchild in child.transform) {
				grandchild.GetComponent<Renderer>().sortingOrder += amount;
			}
		}
		//parent object first layer
		GetComponent<Renderer>().sortingOrder += amount;

	}

	/// <summary>
	/// Push all card components to the back 
	/// </summary>
	public void pushToNormal()
    {
        //rather than using a recusive call, we loop through all the children
        //found. by checking for child -> child (one deep only)
        foreach (Transform child in transform){
			child.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer3;

			//go deeper into the child and bring it back a few layers back
			//array variables contain pre-defined sorting layer strings
			//(see tag manager inspector)
			foreach (Transform grandchild in child.transform) {
				grandchild.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer3;
			}
		}
		//parent object first layer
		GetComponent<Renderer>().sortingLayerName = Util.sortingLayer2;

	}

	/// <summary>
	/// Pushes all card components behind the decks in the corner 
	/// </summary>
	public void pushToCustomLayer(int layer)
    {
		//rather than using a recusive call, we loop through all the children
		//found. by checking for child -> child (one deep only)
		foreach (Transform child in transform){
			// layer+1 must be a valid index into Util.layersArray. Children go one layer above the
			// body.
			child.GetComponent<Renderer>().sortingLayerName = Util.layersArray[layer+1];

			//go deeper into the child and bring it back a few layers back
			//array variables contain pre-defined sorting layer strings
			//(see tag manager inspector)
			foreach (Transform grandchild in child.transform) {
				grandchild.GetComponent<Renderer>().sortingLayerName =  Util.layersArray[layer+1];
			}
		}
		//parent object first layer
		GetComponent<Renderer>().sortingLayerName = Util.layersArray[layer];
	}

	public bool sideFront = true;
	public void flipSides() {
		//flipping front to back
		if (sideFront) {
			// The front sprite is kept so the flip back can restore it. Flipping back does nothing
			// until a front has been stored.
			frontCard = GetComponent<SpriteRenderer>().sprite; //temp holder
			Sprite backCard = Resources.Load<Sprite> ("Sprites/Abilities/" + "backcard");
			GetComponent<SpriteRenderer>().sprite = backCard;
			sideFront = !sideFront;

			foreach (Transform child in transform){
				child.GetComponent<Renderer>().enabled = false;

				//go deeper into the child and bring it back a few layers back
				//array variables contain pre-defined sorting layer strings
				//(see tag manager inspector)
				foreach (Transform grandchild in child.transform) {
					grandchild.GetComponent<Renderer>().enabled = false;
				}
			}
		} 
		else if (frontCard != null) { //flipping back to front
			GetComponent<SpriteRenderer>().sprite = frontCard;
			sideFront = !sideFront;

			//only display what's necessary
			foreach (Transform child in transform){
				
				// Ability cards show only their symbol after flipping back. The freeze overlay
				// always stays hidden after a flip, even on a frozen card.
				if (category != Values.c_ability || child == symbol.transform) {
					child.GetComponent<Renderer>().enabled = true;

					if (freeze != null && child == freeze.transform) {
						child.GetComponent<Renderer>().enabled = false;
					}

					//go deeper into the child and bring it back a few layers back
					//array variables contain pre-defined sorting layer strings
					//(see tag manager inspector)
					foreach (Transform grandchild in child.transform) {
						grandchild.GetComponent<Renderer>().enabled = true;
					}
				}
			}
		}
	}

	//used to change the alpha of all the children of this card gameobject
	private float currentAlpha = 1;
	/// <summary>
	/// Sets every renderer to white at this alpha, dropping any tint. Reading material gives each
	/// renderer its own material instance.
	/// </summary>
	public void setAlpha(float alpha) {
		//rather than using a recusive call, we loop through all the children
		//found. by checking for child -> child (one deep only)

		//set this gameobject's color
		GetComponent<Renderer>().material.color = new Color(1f,1f,1f, alpha);
		foreach (Transform child in transform){
			child.GetComponent<Renderer>().material.color = new Color(1f,1f,1f, alpha);

			//go deeper into the child and bring it back a few layers back
			//array variables contain pre-defined sorting layer strings
			//(see tag manager inspector)
			foreach (Transform grandchild in child.transform) {
				grandchild.GetComponent<Renderer>().material.color = new Color(1f,1f,1f, alpha);
			}
		}
	}

	/// <summary>
    /// Activates the battle mode's card detail view system
    /// </summary>
    private void OnMouseDown()
    {
		if (bm != null) {//for battlemode only
			if (!bm.isInHelpState ()) {//not on help state?
				// OnMouseDrag counts this down while the press is held, so the detail opens after
				// about half a second. runOnce allows one opening per press.
				timer = 0.5f;//delay a bit first before opening card view
				runOnce = true;
			}
		}
	}

	//again only for battle mode
	private void OnMouseDrag() {
		if (bm != null) {
			if (bm.gameState != bm.s_gameOver) {
				if (bm.tutorialState <= bm.t_idle || bm.tutorialState == bm.t_tutorialStats) {
					if (!bm.isInHelpState ()) {
						timer -= Time.deltaTime;
						if (timer < 0 && BattleMode.canOpenMiniDetail) {
							// A singular card with no health left cannot be inspected.
							if ((category == Values.c_singular && health > 0) || category == Values.c_backup || category == Values.c_ability) {
								if (runOnce) {
									StartCoroutine (ShowMiniDetail ());
									runOnce = false;
								}
							}
						}
					}
				}
			}
		}
	}

	//hide the card detail view again
	private void OnMouseUp() {
		if (bm != null) {
			if (!bm.isInHelpState ()) {
				closeMiniDetail ();
			}
		}
	}

	/// <summary>
	/// Resets the static flags so another card can open its detail afterwards.
	/// </summary>
	public void closeMiniDetail() {
		timer = 0;

		//by destroying original card detail object we were able to close it
		if (cardClone != null) {
			Destroy (cardClone);
		}

		//reset the variables that prohibit opening detail while another detail is open
		//at the same time
		if (BattleMode.isMiniDetailOn) {
			BattleMode.isMiniDetailOn = false;
		}
		//if we couldn't open minidetail
		if (!BattleMode.canOpenMiniDetail) {
			//reset the flag
			BattleMode.canOpenMiniDetail = true;
		}
	}

	private IEnumerator ShowMiniDetail() {
		//signals for tutorial to do the next task
		bm.checkTutorialStatsComplete();

		BattleMode.isMiniDetailOn = true;
		//the card detail object. we display this game object
		cardClone = Instantiate (Resources.Load<GameObject>("Prefabs/MiniCardDetail")) as GameObject;
		bm.cardMiniDetailObj = this;

		//positions are set so that it twists for a bit before appearing in the middle of the screen
		//if y is below 0, then we position it at the opposite vertical side of the screen

		float posY = 0;
		// The clone appears on the vertical side opposite the card, 8.43 units right of the
		// viewport's top-right corner.
		if (this.transform.position.y < 0)
        {
			posY = 5.28f;
		}
		else {
			posY = -5.19f;
		}

		Vector3 pos = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, -18));
		cardClone.transform.position = new Vector3(pos.x + 8.43f, posY);

        //set the details of the clone card to the details of the original card
        MiniCardDetail cardDetail = cardClone.GetComponent<MiniCardDetail>();
		cardDetail.Init(cardData, cardMeta, this.GetComponent<SpriteRenderer>());
		
		cardClone.transform.eulerAngles = new Vector3(20, 0, 0);
		GameObject cardCloneImage = cardClone.transform.GetChild(0).gameObject;
		GameObject cardCloneDetail = cardClone.transform.GetChild (1).gameObject;
		cardCloneDetail.transform.localPosition = cardCloneImage.transform.localPosition;

		//animate the card details view opening by syncing a transform rotation in all axis then after, the stats
		//pops out to the side (another gameobject attached to the clone)
		while (cardClone!=null && cardClone.transform.eulerAngles.x != 0) {
			if (cardClone == null) {
				break;
			}
            // Turning from 20 degrees at 80 per second takes about 0.25 s. Both loops end as soon
            // as the clone is destroyed on release.
            cardClone.transform.eulerAngles = Vector3.MoveTowards(
				cardClone.transform.eulerAngles, Vector3.zero, 80f*Time.deltaTime
			);
			yield return null;
		}
		// Exact float equality works because MoveTowards lands on the target.
		while (cardClone!=null && cardCloneDetail != null && cardCloneDetail.transform.localPosition.x != 3.16f) {
			if (cardClone == null) {
				break;
			}
			cardCloneDetail.transform.localPosition = Vector3.MoveTowards(
				cardCloneDetail.transform.localPosition, new Vector3(3.16f, 0), 80f*Time.deltaTime
			);
			yield return null;
		}
	}
}
