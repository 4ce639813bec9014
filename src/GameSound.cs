/*
 * Keeps one sound-effect player that lasts across scenes; later copies destroy themselves and the
 * static Instance exposes the survivor. Most Play methods store a clip in currentSound and go
 * through Play, which swaps the clip on the single AudioSource and restarts it, so a new effect
 * cuts off the previous one. The silver reward sound uses PlayOneShot instead, so its plays can
 * overlap, and it can repeat every 0.1 seconds until StopSilverSound. Scene loads turn looping off
 * and reapply the saved volume.
 */
using UnityEngine;

public class GameSound : MonoBehaviour
{	
	private AudioSource audioSource;

    public AudioClip buttonSoundClip;
    public AudioClip cardDetailClip;
    public AudioClip tabSoundClip;
    public AudioClip silverRewardClip;
    public AudioClip revealCardClip;
    public AudioClip placeCardClip;
    public AudioClip burningClip;

    public AudioClip youWinClip;
    public AudioClip youLoseClip;

    private AudioClip currentSound;

	private static GameSound instance = null;
    public static GameSound Instance
    {
        get { return instance; }
    }

    void Awake() {
        if (instance != null && instance != this)
        {
		    Destroy (this.gameObject);
		    return;
	    }
        else
        {
		    instance = this;
	    }
        audioSource = GetComponent<AudioSource>();
        GetSavedVolume();
		DontDestroyOnLoad(this.gameObject);
	}

    void OnLevelWasLoaded(int level)
    {
        // Looping set through Loop does not carry over into the next scene.
        GetComponent<AudioSource>().loop = false;
        GetSavedVolume();
    }
	
	private void GetSavedVolume()
	{
		if(PlayerPrefs.HasKey("soundSaved"))
			GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("soundSaved");
		else
			GetComponent<AudioSource>().volume = 1f;
	}

    public void Loop(bool yes)
    {
        this.audioSource.loop = yes;
    }

    public void Stop()
    {
        this.audioSource.Stop();
    }

    private void Play()
    {
        this.audioSource.clip = currentSound;
		Values.sound = GetComponent<AudioSource>();
		Values.sound.Play();
        // Volume is read from PlayerPrefs again on every play, so changes saved since the last
        // call are picked up.
        GetSavedVolume();
    }

    public void PlayTabSound()
    {
        currentSound = tabSoundClip;
        Play();
    }

    public void PlayButtonSound()
    {
        currentSound = buttonSoundClip;
        Play();
    }

    public void PlayCardDetailSound()
    {
        currentSound = cardDetailClip;
        Play();
    }

    public void PlayBurningSound()
    {
        currentSound = burningClip;
        Play();
    }

    public void PlaySilverRewardSound(bool repeatable)
    {
        if (repeatable)
        {
            // Invoked by name, so renaming PlaySilverSound silently stops the repetition; the
            // first play comes after 0.1 seconds.
            InvokeRepeating("PlaySilverSound", 0.1f, 0.1f);
        }
        else
        {
            PlaySilverSound();
        }
    }

    public void PlaySilverSound()
    {
        audioSource.PlayOneShot(silverRewardClip);
    }

    public void StopSilverSound()
    {
        // With no arguments this cancels every pending Invoke on this component, not only the
        // silver repeat.
        CancelInvoke();
    }

    public void PlayCardRewardSound()
    {
        currentSound = revealCardClip;
        Play();
    }

    public void PlayPlaceCardSound()
    {
        currentSound = placeCardClip;
        Play();
    }

    public void PlaySoundOnPress(AudioClip _sound)
    {
        currentSound = _sound;
        Play();
    }

    public void PlaySound(AudioClip _sound)
    {
        currentSound = _sound;
        Play();
    }

    public void PlayYouWin()
    {
        PlaySound(youWinClip);
    }

    public void PlayYouLose()
    {
        PlaySound(youLoseClip);
    }
}
