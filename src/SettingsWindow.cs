/*
 * Backs the settings window. Start copies the current audio volumes, Facebook login state,
 * isUniBillOn flag and notification setting into its controls. The handlers write changes back to
 * ServerData, the audio sources or PlayerPrefs. Update polls each frame to disable the Facebook
 * button once a login started here completes, and to save the player when ServerData raises
 * facebookAddToUser.
 */
using UnityEngine;
using UnityEngine.UI;
public class SettingsWindow : MonoBehaviour {

    private ServerData srvr;
    public Slider soundSlider;
    private AudioSource sound;
    public Slider musicSlider;
    private AudioSource music;
    public Button facebookButton;
    public HomeScreenManager homeScreen;
    public Toggle uniBillToggle;
    private bool loggedIntoFacebook;
    private TopBar_Canvas topBar;
    public GameObject messagePanel;
    public Toggle notificationToggle;

    // Use this for initialization
    void Start () {

        // Fetch a reference to the ServerData class.  It holds all of the user's data.
        srvr = ServerData.Instance;
        
        // Find Sounds & Music objects, set volume for UI
        if(GameObject.Find("soundObj")) {
            // Audio objects are found by name; when one is missing, its slider keeps its default
            // value and its handler does nothing.
            sound = GameObject.Find("soundObj").GetComponent<AudioSource>();
            soundSlider.value = sound.volume;
        }
        
        if(GameObject.Find("musicObj")) {
            music = GameObject.Find("musicObj").GetComponent<AudioSource>();
            musicSlider.value = music.volume;
        }

        // Disable the facebook option if we are logged in.
        if(ServerData.Instance.my_player.fb_loggedIn) {
            facebookButton.interactable = false;

        }

        uniBillToggle.isOn = srvr.isUniBillOn;

        // The toggle shows notifications as on, so its value is the inverse of isNotificationOff.
        notificationToggle.isOn = !ServerData.Instance.my_player.isNotificationOff;
        notificationToggle.gameObject.SetActive(true);
    }
    void Update()
    {   
        // loggedIntoFacebook is set by OnButton_Facebook, so the button is only disabled here
        // after a login started from this window.
        if(loggedIntoFacebook && ServerData.Instance.my_player.fb_loggedIn)
        {
            loggedIntoFacebook = false;
            facebookButton.interactable = false;
        }
        
        // The flag is cleared before saving, so the player is saved once per request.
        if(srvr.facebookAddToUser) {
            srvr.facebookAddToUser = false;
            srvr.my_player.savePlayer();
        }
    }
    
    /// <summary>
    /// Inverts the stored flag instead of reading the toggle, so the two stay in step only if this
    /// runs once per toggle change.
    /// </summary>
    public void OnToggle_uniBill()
    {
        bool isOn = !srvr.isUniBillOn;
        srvr.isUniBillOn = isOn;
    }

    
    /// <summary>
    /// Returns the player's tutorial state to the main menu step and clears whichever of the four
    /// per-feature tutorial keys exist. It then asks the home screen to re-evaluate its tutorial
    /// states.
    /// </summary>
    public void OnButton_ResetTutorial()
    {        
        ServerData.Instance.my_player.setTutorialState(ServerData.Instance.my_player.t_mainMenu);
        
        if(PlayerPrefs.HasKey("ActivateCCTutorial"))
            PlayerPrefs.DeleteKey("ActivateCCTutorial");
        
        if(PlayerPrefs.HasKey("ActivateBFCTutorial"))
            PlayerPrefs.DeleteKey("ActivateBFCTutorial");
        
        if(PlayerPrefs.HasKey("ActivateEnhanceTutorial"))
            PlayerPrefs.DeleteKey("ActivateEnhanceTutorial");
        
        if(PlayerPrefs.HasKey("ActivateEvolveTutorial"))
            PlayerPrefs.DeleteKey("ActivateEvolveTutorial");
        
        homeScreen.TutorialStates();
    }

    public void OnButton_ShowCredits(){
    }

    public void OnButton_Facebook()
    {
        if (!ServerData.Instance.my_player.fb_loggedIn) {
            ServerData.Instance.FB_connect.init();
            loggedIntoFacebook = true;
        }
    }
    
    /// <summary>
    /// Applies the slider value live; values are persisted only by OnButton_Close.
    /// </summary>
    public void OnSlider_AdjustSound(){
        if(sound)
            sound.volume = soundSlider.value;
    }
    
    public void OnButon_About(){}
    
    
    public void OnSlider_AdjustMusic(){
        if(music)
            music.volume = musicSlider.value;
    }
        
    /// <summary>
    /// Saves both slider values under soundSaved and musicSaved.
    /// </summary>
    public void OnButton_Close()
    {
        PlayerPrefs.SetFloat("soundSaved", soundSlider.value);
        PlayerPrefs.SetFloat("musicSaved", musicSlider.value);
    }
    
    public void OnButton_Support()
    {
        homeScreen.SendSupportEmail(null, null);
    }
    
    /// <summary>
    /// Opens a fixed external web page.
    /// </summary>
    public void OnButton_Showtime(){
        Application.OpenURL("https://www.sho.com/sho/penny-dreadful/home");
    }
    
    public void OnButton_Help(){
        Application.OpenURL(Values.tournamentRulesPage);
    }
    
    /// <summary>
    /// Stores the inverse of the toggle and saves the player after each change.
    /// </summary>
    public void OnToggle_Notification()
    {
        if (notificationToggle != null)
        {
            // Turn off notifications from push server.
            if (notificationToggle.isOn == false)
            {
                ServerData.Instance.my_player.isNotificationOff = true;
                ServerData.Instance.my_player.savePlayer();
            }
            // Turn on notifications from push server.
            else
            {
                ServerData.Instance.my_player.isNotificationOff = false;
                ServerData.Instance.my_player.savePlayer();
            }

        }

    }

}
