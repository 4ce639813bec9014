/*
 * Shows one chat message with its author and avatar. Init sets the texts and colours: moderators
 * get an "ADMIN " prefix in red, and the player's own lines get a half-transparent background. If
 * the avatar ID matches a card meta, that card loads its image and LoadImage runs on the
 * ChatManager. LoadImage waits for the real image, copies it into a 92×128 texture, wraps it in a
 * sprite and then calls the callback. OnDestroy frees the sprite and texture it made.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Meltavio.Cardbreaking;
using Meltavio.HOS;

using UnityEngine.UI;

public class ChatObject : MonoBehaviour {

	public Image avatarImage;
	public Text usernameText;
	public Text messageText;
	public Image textBackground;

	private CardMeta cardMeta;
	private Texture2D avatarTexture;
	private Sprite avatarSprite;

	public void Init(string username, string avatarID, string message, bool isMod = false, System.Action callback = null){

		if(!isMod) {
			usernameText.text = username;
		}else {
			usernameText.text = "ADMIN " + username;
			usernameText.color = Color.red;
		}

		// With no matching card meta, LoadImage never runs and the callback is never called.
		if(ServerData.Instance.cardsMetaList.ContainsKey(avatarID)){

			cardMeta = ServerData.Instance.cardsMetaList[avatarID];
			cardMeta.loadImageToSprite(null, avatarImage);

			// The coroutine runs on the scene's ChatManager, so it stops with that object, not
			// with this one.
			ChatManager chatManager = GameObject.FindObjectOfType(typeof(ChatManager)) as ChatManager;
			chatManager.StartCoroutine(LoadImage(callback));
		}

		if(username == ServerData.Instance.my_player.username){
			textBackground.color = new Color(1, 1, 1, 0.5f);
		}

		messageText.text = message;

		// This comes after the own-message check, so moderator styling replaces that background
		// colour.
		if(isMod){
			messageText.color = Color.red;
			textBackground.color = Color.white;
		}
	}

	IEnumerator LoadImage(System.Action callback = null) {

		// Waits while the placeholder sprite named "backcard" is still shown.
		while(avatarImage.sprite.name == "backcard"){
			yield return null;
		}

		cardMeta.sprites[0] = null;

		// GetPixels needs a readable source texture. The copy is RGB24 with no mipmaps, so alpha
		// is dropped before scaling to 92 by 128.
		Texture2D currentTex = avatarImage.sprite.texture;
		var newTexture = new Texture2D(currentTex.width, currentTex.height, TextureFormat.RGB24, false);
		newTexture.SetPixels(currentTex.GetPixels());
		TextureScale.Bilinear(newTexture, 92,128);
		Texture2D processedTexture = newTexture;
		avatarTexture = newTexture;

		Rect r = new Rect(0, 0, processedTexture.width, processedTexture.height);
		Vector2 v = new Vector2();
		v.Normalize();
		// Uses the whole texture with a centred pivot at 100 pixels per unit.
		Sprite mysprite = Sprite.Create(processedTexture, r, new Vector2(0.5f, 0.5f), 100);
		avatarSprite = mysprite;
		avatarImage.sprite = mysprite;

		if(callback != null)
			callback();
	}

	void OnDestroy(){
		// Sprites and textures made at runtime are not freed along with the GameObject, so they
		// are destroyed here.
		if(cardMeta != null){
			cardMeta.sprites[0] = null;
		}
		if(avatarSprite != null){
			Destroy(avatarSprite);
		}
		if(avatarTexture != null){
			Destroy(avatarTexture);
		}
	}
}
