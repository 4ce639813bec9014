/*
 * Gives hands-on checks of the ServerData singleton's current player and cards, with each public
 * method doing one action and logging the result. playerCardIndex is the shared cursor:
 * showNextPlayerCard advances and wraps it, and deleteCard and assignPlayerCurrentAvatarCard act
 * on the card at that index. Card images are drawn into the SpriteRenderer sr through
 * showCardInstance. SubmitName stores the input text that loadPlayerObject later logs. Several
 * methods have empty bodies.
 */
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;

public class Test : MonoBehaviour
{

		/// <summary>
		/// The Image whose visibility invisible toggles.
		/// </summary>
		public Image img;

		/// <summary>
		/// Starts at 0, but showNextPlayerCard increments before reading, so with three cards
		/// successive calls show indexes 1, 2, 0.
		/// </summary>
		public int playerCardIndex;

		public CardMeta currentCard;

	    public CardData currentCardInstance;

	    public GameObject newGO;

	    private string txtPlayerName;
	    private string txtPlayerID;
	    public int cardIndex = -1;
	    private ServerData myServerData;

	    /// <summary>
	    /// Target renderer for every card image loaded here.
	    /// </summary>
	    public SpriteRenderer sr;

	    // Use this for initialization

	    private void Start ()
	    {
	        // Creates an empty GameObject in the scene at Start and keeps it in newGO.
	        newGO = new GameObject("CardGameObject");
	        myServerData = ServerData.Instance;
	    }

    
	    // invisibility
	    public void QuiteScene ()
	    {
	        Debug.Log("reverting to main menu ... ");
	        // Leaves the test scene by loading the scene named "MainMenu" through Util.
	        Util.loadScene("MainMenu");
	    }


	    public void invisible ()
	    {
	        // Each call flips the Image's enabled state, so two calls restore it.
	        img.enabled = !img.enabled;
	    }
    
	    // load cards

	    public void loadCardsFromServer ()
	    {

	    }
    
    

    
	    // checking metadata

	    public void loadStatus ()
	    {

			// Prints the load flags and counts held by ServerData, followed by the player's own
			// debug output.
			Debug.Log(" season data loaded (global)" + ServerData.Instance.metaDataloaded);
			Debug.Log(" quest metadata loaded " + ServerData.Instance.questMetaDataLoaded);
			Debug.Log(" card metadata loaded " + ServerData.Instance.cardMetaDataLoaded);
	        Debug.Log(" seasons: " + ServerData.Instance.seasonsDict.Count);
	        Debug.Log("card metadata count: " + ServerData.Instance.cardsMetaList.Count);


	        ServerData.Instance.my_player.writeDebugInfo();

	    }

	    // testing saving to the database

	    public void createTestObject ()
	    {
	        // Saves a "TestObject" record with a single foo field; the outcome is only logged.
	        RestObject x = new RestObject("TestObject");

	        x["foo"] = "barunity";
	        Debug.Log("saving foo .. bar unity");
	        x.SaveAsync(delegate (bool success, string error) {
				if (success) {
					Debug.Log("Successfully saved foo");
				} else {
					Debug.Log(error);
				}
			});
	    }


	    public void loadQuestMetadata ()
	    {
	        

	    }
    
     

	    public void loadPlayerObject ()
	    {
	
	        string name;
	        string player_id;
	        // Both values come from SubmitName and stay null until it has run for each input.
	        name = this.txtPlayerName;
	        player_id = txtPlayerID;

	        Debug.Log("SUBMIT: name:" + name + ", player_id:" + player_id);
        
	    }

	    public void AddCardToPlayer ()
	    {
	    }


	    public void SubmitName (InputField myInput)
	    {
	        // Any input not named "inputPlayer" is taken as the player ID field.
	        if (myInput.name == "inputPlayer") {
	            txtPlayerName = myInput.text;
	          
	        } else {
	            txtPlayerID = myInput.text;
	        }
			
	    }


	    // PLAYER FUNCTIONS
    


    



			#region player and cards testing

		    public void loadImages()
		    {
			    
		    }

	        public void showNextCard ()
		    {
	    
		    }

	        public void showPrevCard ()
		    {
		   
		    }
    
		    public void showNextPlayerCard ()
		    {
			      
				this.playerCardIndex++;

			    CardDataList playerCards = ServerData.Instance.my_player.myCards;

	    
			    // Wraps the cursor back to the first card once it passes the end of the player's
			    // card list.
			    if (this.playerCardIndex >= playerCards.Count) {
			        this.playerCardIndex = 0;
			    }
	    
			    CardData cardInstance = playerCards.getCard(this.playerCardIndex);
				
				CardMeta card = cardInstance.cardMeta;
			    
				Debug.Log("IMG#" + this.playerCardIndex + ", name of current card: " + card.name);

				// Loads the card's image into sr, passing null as the second argument.
				card.loadImageToSprite(sr, null);

			    cardInstance.writeDebugInfo();
		   
		    }
    
    

		    public void deleteCard ()
		    {
			  
			    PlayerData my_player = ServerData.Instance.my_player;
			    // The same validity check guards each method here that changes or reads the
			    // player's cards.
			    if (!my_player.isValid) {
			        Debug.Log("ERROR - CURRENT PLAYER IS NOT VALID ... ");
			        return;
			    }

			    CardData playerCard = my_player.myCards.getCard(this.playerCardIndex);

			    if (playerCard == null) {
			        Debug.Log("no current card to delete");
			        return;
			    }

			    // The card is shown before it is deleted, so sr keeps displaying the card just
			    // removed.
			    showCardInstance(playerCard);

			    //deleting the current card ..
			    my_player.myCards.deleteCard(playerCard);
		   
		    }

		    public void assignPlayerCurrentAvatarCard ()
		    {

			    PlayerData my_player = ServerData.Instance.my_player;
			    if (!my_player.isValid) {
			        Debug.Log("ERROR - CURRENT PLAYER IS NOT VALID ... ");
			        return;
			    }

			    // set avatar card
			    CardData c = my_player.myCards.getCard(this.playerCardIndex);
			    // Player debug info is written before and after the change so the two logs can be
			    // compared.
			    my_player.writeDebugInfo();
			    my_player.addAvatar(c);  // this also saves the player

			    showCardInstance(c);
			    Debug.Log("assigned avatar card!-----");

			    // should show the new card ...
			    my_player.writeDebugInfo();
		   
		    }


	    	/// <summary>
	    	/// Shared by the delete, avatar and avatar-display methods to draw one owned card's
	    	/// image into sr.
	    	/// </summary>
	    	public void showCardInstance(CardData ci)
		    {
				CardMeta card = ci.cardMeta;

				card.loadImageToSprite(sr, null);
		   
		    }


		    public void showPlayerAvatarCard ()
		    {
		        // current player avatar ..

			    PlayerData my_player = ServerData.Instance.my_player;
			    if (!my_player.isValid) {
			        Debug.Log("ERROR - CURRENT PLAYER IS NOT VALID ... ");
			        return;
			    }

			    // A null result means the player has no avatar card; it is logged and nothing is
			    // drawn.
			    CardData cardInstance = my_player.getAvatar ();
			    if (cardInstance == null) {
			        Debug.Log(" player has not avatar card");
			        return;
			    }

			    showCardInstance(cardInstance);
		   
		    }

		    public void loadPlayerCards ()
		    {
		        Debug.Log("loading cards for player ...async ...");

			    PlayerData my_player = ServerData.Instance.my_player;
		
		    }

		    public void loadPlayerAndCards_Cloud ()
		    {
				string player_id = string.Empty;
				string parse_id = string.Empty;
		   
		    	// Uses a fixed player id, while the parse id and the third argument stay empty.
		    	player_id = "SsuKDvBBnU";
		        


			    Debug.Log("loading player data  ...cloud ...");

			    PlayerData my_player = ServerData.Instance.my_player;
			
			    // my_player is passed in to receive the loaded data.
			    ServerData.Instance.Cloud_loadPlayerData (player_id, parse_id, string.Empty, my_player);	// loads both card and player data


		   
		    }


		    public void savePlayer ()
		    {
		        Debug.Log("saving player ...async ...");

			    PlayerData p = ServerData.Instance.my_player;
			    // Each call raises level by 1 and xp by 2 before saving, e.g. level 4 and xp 10
			    // are saved as 5 and 12.
			    p.level = p.level + 1;
			    p.xp = p.xp + 2;

			    int card_count = p.myCards.Count;
			    Debug.Log("number of cards owned by this player: " + card_count);

			    p.savePlayer ();

		   
		    }

		    public void assignTextureToImage (Texture2D texture, Image x)
		    {
		        // The rectangle covers the whole texture, so the sprite uses every pixel.
		        Rect rec = new Rect (0, 0, texture.width, texture.height);
				Vector2 a;
				a = new Vector2();
				a.Normalize();

		        // The pivot (0.5, 0.5) puts the sprite's origin at its centre.
		        Sprite s = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f));
		        Debug.Log("created sprite from texture!");

		        x.sprite = s;

		    }
		   

			#endregion



	    // Update is called once per frame
	    private void Update ()
	    {
	        
	    }
}
