/*
 * Keeps one music player that lasts across scene loads. The first instance survives, later copies
 * destroy themselves, and the survivor starts the main title track at once. Its Start coroutine
 * initializes the asset bundle manager and then appends two downloaded clips to audioClips, so
 * indexes past the inspector-assigned clips are valid only after those loads. StartMusic picks a
 * track by using the musicNames value as an index into audioClips, and the saved volume is
 * reapplied on each scene load and each track request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;

public class GameMusic : MonoBehaviour {
	private AudioSource audioSource;
    public List<AudioClip> audioClips;
    
    /// <summary>
    /// Static, so the last requested track is shared; StartMusic does not restart playback when
    /// asked for this same value.
    /// </summary>
    public static Values.musicNames currentClip;

    private static GameMusic instance = null;
    private float startTime;
    void Awake() {
        if(instance != null && instance !=this) {
		    Destroy (this.gameObject);
		    return;
	    } else {
		    instance = this;
	    }
        audioSource = GetComponent<AudioSource>();
        GetSavedVolume();
		currentClip = Values.musicNames.mainTitle;
        // A value beyond the loaded clips, e.g. 5 with only 3 clips, falls back to the first clip.
        if ((int)currentClip < audioClips.Count)
        {
            audioSource.clip = audioClips[(int)currentClip];
        }
        else
        {
            audioSource.clip = audioClips[0];
        }
		Values.music = GetComponent<AudioSource>();
		Values.music.Play();
		DontDestroyOnLoad(this.gameObject);
	}

    // Initialize the downloading url and AssetBundleManifest object.
    IEnumerator Start()
    {
        startTime = Time.realtimeSinceStartup;
		AssetBundleManager.SetSourceAssetBundleURL("https://assets.example/asset-bundles");

        // Initialize AssetBundleManifest which loads the AssetBundleManifest object.
        var request = AssetBundleManager.Initialize();
        if (request != null)
            yield return StartCoroutine(request);

        // Loaded one after the other, so the clips are appended in this order and their list
        // indexes depend on it.
        yield return StartCoroutine(LoadMusicFromAssetBundle("5 Street. Horse. Smell. Candle."));
        yield return StartCoroutine(LoadMusicFromAssetBundle("WELCOMEGRAND"));
    }

    IEnumerator LoadMusicFromAssetBundle(string musicName) 
    {
        var request = AssetBundleManager.LoadAssetAsync("music", musicName, typeof(AudioClip));
        if (request == null)
        {
            yield break;
        }

        yield return StartCoroutine(request);

        AudioClip song = request.GetAsset<AudioClip>();
        if (song != null)
        {
            audioClips.Add(song);
        }

        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log((musicName + (song == null ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds"));
    }

	void OnLevelWasLoaded(int level){
		GetSavedVolume();
	}
	
	private void GetSavedVolume()
	{
		if(PlayerPrefs.HasKey("musicSaved"))
			GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("musicSaved");
		else
			GetComponent<AudioSource>().volume = 1f;
	}

    public void StartMusic(Values.musicNames _musicName)
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        if (_musicName != currentClip)
        {
            currentClip = _musicName;

            Debug.Log("PLAYING " + currentClip.ToString());
            if ((int)currentClip < audioClips.Count)
                audioSource.clip = audioClips[(int)currentClip];
            else
                audioSource.clip = audioClips[0];
            
            PlayMusic();
        }
        // Runs even when the track is unchanged, so a volume saved since the last call takes
        // effect.
        GetSavedVolume();
    }

    private void PlayMusic()
    {
        Values.music = GetComponent<AudioSource>();
        Values.music.Play();
    }

}
