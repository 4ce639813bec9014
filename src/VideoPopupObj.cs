using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an animated popup that offers an episode video. init caches the Quests owner, the child
/// play button and the episode image, and hides the popup. show resets the popup to startPos at
/// zero scale and starts the move, and Update then slides and scales it to finalPos. When it
/// arrives, Update starts the play button wobble. Touches are handed to checkPopupCollision, which
/// opens the link for the current platform from the first location's first sub-location. closePopup
/// hides the popup, puts back its full size and returns Quests to its map state.
/// </summary>
public class VideoPopupObj : MonoBehaviour {
    
    private btnWobble playButtonWobble;
    private Quests q;
    private SpriteRenderer episodeImg;
    private Vector3 finalPos = new Vector3(0, -0.5f, 0);
    private Vector3 moveTo, finalSize, startPos;
    private bool moving;
    float speed, totalDistance;

    private ServerData srvr;
    // Use this for initialization
    void Start () {
        
    }
    // Update is called once per frame
    void Update () {
        if(moving) {
            // The step size grows by 10% each frame (0.1, 0.11, 0.121, ...), so the popup speeds
            // up as it travels. The scale follows the fraction of totalDistance already covered,
            // going from 0 to finalSize.
            transform.position = Vector3.MoveTowards(transform.position,moveTo, speed);
            float distance = Vector3.Distance(transform.position,moveTo);
            float mod = (totalDistance - distance)/totalDistance;
            transform.localScale = new Vector3(mod*finalSize.x, mod*finalSize.y, 1);
            speed *= 1.1f;
            // MoveTowards lands exactly on moveTo once the remaining distance is no more than
            // speed, so this exact zero check is reached.
            if(distance == 0) {
                moving = false;
                playButtonWobble.init();
            }
        }
    }
    /// <summary>
    /// Must run before show, because show and Update use srvr, startPos, episodeImg and
    /// playButtonWobble. The popup needs children named playButton (with btnWobble) and
    /// episodeImage (with SpriteRenderer).
    /// </summary>
    public void init(Quests quest, Vector3 startPos) {
        this.q = quest;
        srvr = ServerData.Instance;
        this.gameObject.SetActive(false);
        playButtonWobble = transform.Find("playButton").gameObject.GetComponent<btnWobble>();
        episodeImg = transform.Find("episodeImage").gameObject.GetComponent<SpriteRenderer>();
        this.startPos = startPos;
    }
    public void show(int episodeNum) {
        this.gameObject.SetActive(true);
        // The current localScale is taken as the full size, so it must be the full size when show
        // runs; closePopup restores it for that reason.
        finalSize = this.transform.localScale;
        transform.position = startPos;
        transform.localScale = Vector3.zero;
        
        moveToPos(finalPos);
        // One step is taken before totalDistance is measured, so that step counts as scale 0, the
        // starting point of the animation.
        transform.position = Vector3.MoveTowards(transform.position,moveTo, speed);
        totalDistance = Vector3.Distance(transform.position,finalPos);

        string path = "Sprites/EpisodeMenu/episode" + episodeNum;
        Sprite sp = null;
        // Only season 1 tries a bundled sprite from Resources. Other seasons, or a sprite that is
        // not found, use the episodeImgURL of the first sub-location in the first location of that
        // episode. episodeNum is 1-based, so episode 3 reads myEpisodes[2].
        if(srvr.my_player.seasonIdx == 1)
            sp = Resources.Load <Sprite>(path);
        
        if(sp == null) {
            SeasonMeta sm = srvr.seasonsDict[srvr.my_player.seasonIdx];
            System.Uri imgUrl = sm.myEpisodes[episodeNum-1].locationsList[0].subLocations[0].episodeImgURL;
            if(imgUrl != null)
            srvr.loadImageToObj(true, episodeImg, null, imgUrl);
        } else {
             episodeImg.sprite = sp;
        }
        
    }

    
    public void moveToPos(Vector3 pos) {
        moving = true;
        this.moveTo = pos;
        speed = .1f;
    }

    public bool checkPopupCollision(RaycastHit hit, List<LocationMeta> locations) {
        Util.logD("checkPopupCollision=" + hit.collider.tag );
        // The chosen link depends on the platform: Android opens the Google link, iPhone opens the
        // iTunes link, and every other platform opens the Showtime link.
        if(hit.collider.tag == "playBtn") {
              if(Application.platform == RuntimePlatform.Android) {
                Application.OpenURL(locations[0].subLocations[0].v_googleURL);
            } else   if(Application.platform == RuntimePlatform.IPhonePlayer) {
                Application.OpenURL(locations[0].subLocations[0].v_itunesURL);
            } else {
                Application.OpenURL(locations[0].subLocations[0].v_showtimeURL);
            }
                return true;
        }
        return false;
    }

    /// <summary>
    /// Mirrors the platform choice in checkPopupCollision and returns false only when that
    /// platform's link is null, so an empty string still counts as visible.
    /// </summary>
    public bool isVisible(List<LocationMeta> locations) {
        if(Application.platform == RuntimePlatform.Android) {
            if(locations[0].subLocations[0].v_googleURL == null)
                return false;
            else
                return true;
        } else   if(Application.platform == RuntimePlatform.IPhonePlayer) {
            if(locations[0].subLocations[0].v_itunesURL == null)
                return false;
            else
                return true;
        } else {
            if(locations[0].subLocations[0].v_showtimeURL == null)
                return false;
            else
                return true;
        }

    }

    public void closePopup() {
        this.gameObject.SetActive(false);
        transform.localScale = finalSize;
        transform.position = moveTo;
        q.activePopup = null;
        q.setState(Quests.s_map);
    }
    

}
