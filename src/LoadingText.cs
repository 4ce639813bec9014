/*
 * Drives a loading screen with two coroutines started in Start. One cycles the label through one,
 * two and three dots every half second, forever. The other walks the ServerData load flags in a
 * fixed order. For each stage it shows a status line, creeps the slider forward while waiting,
 * then snaps the slider to that stage's number out of nine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoadingText : MonoBehaviour
{
    public UnityEngine.UI.Text loadingText;
    public UnityEngine.UI.Slider slider;
    public UnityEngine.UI.Text processText;
    /// <summary>
    /// Seconds each dot pattern stays on screen, so one full cycle of the three patterns takes 1.5
    /// seconds.
    /// </summary>
    const float timer = 0.5f;

    void Start()
    {
        StartCoroutine(Loading());
        StartCoroutine(LoadingProcess());
    }

    IEnumerator Loading()
    {
        while (true)
        {
            loadingText.text = "LOADING.";
            yield return new WaitForSeconds(timer);

            loadingText.text = "LOADING..";
            yield return new WaitForSeconds(timer);

            loadingText.text = "LOADING...";
            yield return new WaitForSeconds(timer);
        }
    }

    IEnumerator LoadingProcess()
    {
        // Each of the nine stages ends on a whole slider value from 1 to 9; for example, once
        // player data has loaded the bar jumps to 3 of 9, a third full.
        slider.maxValue = 9;

        processText.text = "Loading Config Data...";
        // Each wait loop polls its flag once per frame, and the stages are checked strictly in
        // this order, so a flag that turns true early is only noticed when its turn comes.
        while (!ServerData.Instance.configLoaded)
        {
            moveSlider();
            yield return null;
        }
        slider.value = 1;


        processText.text = "Loading MetaData...";
        while (!ServerData.Instance.metaDataloaded)
        {
            moveSlider();
            yield return null;
        }
        slider.value = 2;

        processText.text = "Loading Player Data...";
        while (!ServerData.Instance.playerDataLoaded)
        {
            moveSlider();
            yield return null;
        }
        slider.value = 3;

        processText.text = "Loading Daily News...";
        while (!ServerData.Instance.doneLoadingDailyNews)
        {
            moveSlider();
            yield return null;
        }
        slider.value = 4;

        processText.text = "Loading Constants...";
        while (!ServerData.Instance.constantLoaded)
        {
            moveSlider();
            yield return null;
        }
        slider.value = 5;

        processText.text = "Loading Facebook...";
        while (!ServerData.Instance.doneLoadingFacebookInvites)
        {
            moveSlider();
            yield return null;
        }
        slider.value = 6;

        processText.text = "Loading Store...";
        while (!ServerData.Instance.store.storeLoaded)
        {
            moveSlider();
            yield return null;
        }
        slider.value = 7;

        processText.text = "Loading Featured Cards...";
        while (!ServerData.Instance.featureLoaded)
        {
            moveSlider();
            yield return null;
        }
        slider.value = 8;

        processText.text = "Loading Tournament...";

        processText.text = "Loading Daily Quest...";
        while (!ServerData.Instance.dailyQuestLoaded)
        {
            moveSlider();
            yield return null;
        }

        slider.value = 9;
        processText.text = "Done!";

        // After the label reads Done!, the coroutine still waits for tournament data before
        // switching to the final label; the bar is already at 9 by then.
        while (!ServerData.Instance.tourServerData.doneLoadingTournament)
        {
            moveSlider();
            yield return null;
        }

        slider.value = 9;
        processText.text = "Done Loading";


    }


    /// <summary>
    /// Adds 0.0003 per frame only while ServerData reports a connection, so progress stalls
    /// offline; at 60 frames per second that is about 0.018 per second, so the bar mostly advances
    /// through the whole-number snaps.
    /// </summary>
    void moveSlider()
    {
        if (ServerData.Instance.internetConnected)
        {
            slider.value += 0.0003f;
        }
    }

    void OnDisable()
    {
        StopCoroutine(Loading());
        StopCoroutine(LoadingProcess());
    }
}
