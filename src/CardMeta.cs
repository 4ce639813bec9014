/*
 * Holds one card's definition and caches one sprite per frame type (stage index).
 * loadFieldsFromServerObject copies stats from a RestObject, with defaults for missing keys.
 * loadImageToSprite clamps the frame type and reuses a cached sprite when one exists. Otherwise it
 * records whether a local image file exists and hands off to
 * ServerData.Instance.loadTextureToCardDef. The arrays sprites, imgLocals and localFilePaths are
 * all indexed by that clamped frame type, and internal_loadsprite fills the sprite slot.
 */
using UnityEngine;
using System;
using IO = System.IO;
using UnityEngine.UI;

public class CardMeta
{

	public string name; 
	public string id;
	public int level ;//individual card level for leveling up
	public int stage;// evolution stage of the card, lvl10, 20, 30 etc 
	public int numConsumable;
	public string desc;
	public string quote;
	public string briefDesc;
	public bool isActive;
	public int type;// 0=character 1=boost card, 2=ability, 3=consumable
	public int symbolType;// the type label on the card
	public int abilityType;// sub type of abilities character, status, behavior
	public string category;// the class of the card (symbol) 
	public int attack;
	public int defense;// lets call it HP
	public int rarity;
	public string objectID;
	public bool excludeFromCardPack;
	public System.Uri url;
	public bool hasurl = false;
	public bool imgLoaded = false;
	public WWW www;
	public Texture2D myTexture;
	public Texture2D myTextureCache;
	public bool imgLocal;
	public string localfilepath;
	public string lastDownloadedUri;
	public System.DateTime lastDownloadedImage;
	public int frameType = 0;

	//JUST FOR DECK LOAD
	public bool isLoading = false;
	private string fname = string.Empty; 
	public string imgName = string.Empty;
	public bool isStartingCharacter;


	//for different card type path texture craziness. 

	public string[] imgNames = new string[Values.maxStage];
	public bool canLoad = true;
	public Sprite[] sprites = new Sprite[Values.maxStage]; 
	public bool[] imgLocals = new bool[Values.maxStage];
	public string[] localFilePaths = new string[Values.maxStage];

	public void loadImageToSprite(SpriteRenderer sr, Image img){

		// Loads frame type 0 without a reset and without a callback.
		loadImageToSprite(sr,img, false,0);

	} 

	public void loadImageToSprite(SpriteRenderer sr, Image img, int frameType, Action onLoadedCallback=null,  bool useCombineTextures=true, Image border=null, Image pentagram=null){
		
		loadImageToSprite(sr,img, false, frameType,onLoadedCallback,useCombineTextures,border,pentagram);
		
	}

	/// <summary>
	/// The field keeps the frameType as passed; only the local parameter is clamped below.
	/// resetImage marks the image as not local even when a saved file exists.
	/// </summary>
	public void loadImageToSprite(SpriteRenderer sr, Image img, bool resetImage, int frameType, Action onLoadedCallback=null, bool useCombineTextures=true, Image border=null, Image pentagram=null){


		this.frameType = frameType;
		canLoad = true;
		isLoading = true;

		//get correct frame type
		if (frameType < 0){ 
			// Out-of-range values are clamped to a valid array index. For example, if maxStage is
			// 4, -2 becomes 0 and 7 becomes 3.
			frameType=0;
		}else if(frameType > Values.maxStage -1){
			frameType=Values.maxStage-1;
		}

		//card already loaded for this frametype. 
		if (sprites[frameType] != null){

			if (sr != null){
				sr.sprite = sprites[frameType];
			}
			if (img != null){
				img.sprite = sprites[frameType];
			}
			isLoading = false;
			// The three load counters advance on this cache-hit path just as on the no-URL path.
			// This keeps totals counting every request, whether or not a download happens.
			DeckBuilder.totalLoaded++;
			CardCollectionsManager.totalLoaded++;
			Values.totalImageLoaded ++;
			Debug.Log ("FRAMETYPE THERE");
			if (onLoadedCallback != null){
				onLoadedCallback();
			}
			return;

		}

		// Without a URL the counters still advance, but onLoadedCallback is not invoked and no
		// sprite is set.
		if (!hasurl){ 
			Debug.Log (" CARD METADATA HAS NO IMAGE URL: name="+ name+ " id="+ objectID);
			Values.totalImageLoaded ++;
			isLoading = false;
			CardCollectionsManager.totalLoaded ++;
			DeckBuilder.totalLoaded ++;
			return;
		}

		// getLocalFilePath also sets fname, which the log lines below print.
		string filePath = getLocalFilePath(frameType);
		if(IO.File.Exists(filePath)){
			Util.logR("file exists! "+fname);
			imgLocals[frameType] = true;
			localFilePaths[frameType] = filePath;
		}else{
			imgLocals[frameType] = false;
			Util.logR("filedoesn't exist!: " + fname);
		}

		if (resetImage){
			imgLocals[frameType] = false;
		}
	
		ServerData.Instance.loadTextureToCardDef(this, true, sr,img,frameType, onLoadedCallback,useCombineTextures, border, pentagram );

	}

	private string getLocalFilePath(int frameType){

		// Requires url to be non-null; loadImageToSprite only gets here when hasurl is true.
		string ur = url.ToString();
		string filenameonly = IO.Path.GetFileNameWithoutExtension(ur);
		string extension = IO.Path.GetExtension(ur);
		string absoluteFileName = IO.Path.GetFileName(ur);

		fname = absoluteFileName;

		// Inserts the frame type before the last four characters, which assumes a dot plus a
		// three-letter extension. For example, "hero.png" with frame 2 gives "hero2.png". A file
		// name shorter than four characters makes Insert throw.
		fname = fname.Insert(fname.Length -4 , frameType.ToString()); 

		Util.logR("local file name only:"+ fname);

		String path = Application.persistentDataPath+"//cards//";
		// CreateDirectory does nothing if the folder already exists, so calling it on every lookup
		// is harmless.
		IO.Directory.CreateDirectory (path);

		string fpath = path + fname;

		Util.logR("full file path" + fpath);

		return fpath;
		
	}
	
	
	public void internal_loadsprite(int frameType, Texture2D myTexture){

		// A null or destroyed Unity texture tests false here, and no sprite is stored.
		if (!myTexture){ 
			Debug.Log("ERROR - NO TEXTURE FOR CARD: " + name); 
			return;
		}


		Rect  rec = new Rect(0,0,myTexture.width,myTexture.height);
		Vector2 pivot = new Vector2();
		pivot.Normalize();

		Util.logR("creating sprite from texture! "+ name);
		// The sprite spans the whole texture, with a centred pivot and 100 pixels per unit.
		// frameType is not clamped here, so the caller must pass a valid index.
		Sprite aSprite= Sprite.Create(myTexture, rec, new  Vector2(0.5f,0.5f),100.0f );
		sprites[frameType] =  aSprite;

	}

	/// <summary>
	/// Fields are reset to a default when their key is missing, so values from an earlier load
	/// don't linger. Exceptions: isStartingCharacter is left as is when absent, and abilityType and
	/// numConsumable are only touched for types 2 and 3.
	/// </summary>
	public void loadFieldsFromServerObject ( RestObject p){
		if (p != null){
			objectID =   p.ObjectId;
			if (p.ContainsKey("name")){
				name = p.Get<string>("name");
			}else{
				name = "not available";
			} 
			Util.logR("CARDDEF: name: "+ name);

			if (p.ContainsKey("quotes")){
				quote = p.Get<string>("quotes");
			}else{
				quote = string.Empty;
			} 
			Util.logR("CARDDEF: quote: "+ quote); 

			if (p.ContainsKey("attack")){
				attack = p.Get<int>("attack");
			}else{
				attack = 0;
			}
			Util.logR("CARDEF attack: "+ attack);

			if (p.ContainsKey("defense")){
				defense = p.Get<int>("defense");
			}else{
				defense = 0;
			}
			Util.logR("CARDEF defense: "+ defense);

			if (p.ContainsKey("symbol")){
				symbolType = p.Get<int>("symbol");
			}else{
				symbolType = 0;
			}
			Util.logR("CARDEF family: "+ symbolType);

			if (p.ContainsKey("rarity")){
				rarity = p.Get<int>("rarity");
			}else{
				rarity = 0;
			}
			Util.logR("CARDEF rarity: "+ rarity);

			if (p.ContainsKey("fullDescription")){
				desc = p.Get<string>("fullDescription");
			}else{
				desc = string.Empty;
			} 
			Util.logR("CARDEF desc: "+ desc); 

			if (p.ContainsKey("type")){
				type = p.Get<int>("type");
			}else{
				// -1 marks a card whose type was not sent; it matches none of the types listed for
				// the field.
				type = -1;
			}
			Util.logR("CARDEF type: "+ type);

			if (type == 2){ // its an ability type

				if (p.ContainsKey("abilityType")){
					abilityType = p.Get<int>("abilityType"); 
				}else{
					abilityType = 0;
				}
				Util.logR("CARDEF ability type: "+ abilityType);
			}
			
			if (type == 3){//its a consumable type 

				if (p.ContainsKey("numConsumable")){
					numConsumable = p.Get<int>("numConsumable");
				}else{
					numConsumable = 0;
				}
				Util.logR("CARDEF number of consumables: "+ numConsumable);
			}

			if (p.ContainsKey("isStartingCharacter")){
				isStartingCharacter = p.Get<bool>("isStartingCharacter");
			}

			if (p.ContainsKey("isActive")){
				isActive = p.Get<bool>("isActive");
			}else{
				isActive = false;
			}

	    	// Spaces are stripped to form imgName; for example, "Fire Mage" becomes "FireMage".
	    	imgName = name.Replace(" ", string.Empty);
			if (p.ContainsKey("excludeFromCardPack")){
				excludeFromCardPack = p.Get<bool>("excludeFromCardPack");
			}else{
				excludeFromCardPack = false;
			}

		}else {
			// A null object leaves every field unchanged.
			Debug.Log("CARD_DEF: INVALID SERVER OBJECT ... ");
				return;
		}

	}

}
