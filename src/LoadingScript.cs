/*
 * Drives a loading overlay made of an Image and a child Text. LoadScreenOn starts a coroutine that
 * pulses their alpha between 0.5 and about 0.05 until LoadScreenOff stops it and makes both fully
 * transparent. LockScreen replaces this with a fixed dimmed message on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LoadingScript : MonoBehaviour
{
    public Color loadingTextColor;
    public string loadText;
    public Sprite loadImageSprte;

    private Image loadI;
    private Text loadT;
    private bool isActive;
    private bool lockScreen;

    void Awake()
    {
        // These references are cached here so that Start and the public methods can use them; the
        // Text is the first one found on this object or its children.
        loadI = GetComponent<Image>();
        loadT = GetComponentInChildren<Text>();
    }

    void Update()
    {
        // LockScreen only sets a flag, so the locked look is applied here on the following frame;
        // stopping coroutines first keeps a running pulse from overwriting these colors.
        if(lockScreen)
        {
            lockScreen = false;
            StopAllCoroutines();
            loadT.text = loadText;
            loadT.color = Color.black;
            loadI.color = new Color(0, 0, 0, 0.5f);
        }
    }

    void Start()
    {
        loadI.sprite = loadImageSprte;
        loadT.text = loadText;
        loadT.color = loadingTextColor;
    }

    public void LoadScreenOn()
    {
        isActive = true;
        StartCoroutine(animateLoadScreen());
    }
    public void LoadScreenOff()
    {
        isActive = false;
        StopAllCoroutines();
        loadI.color = Color.clear;
        loadT.color = Color.clear;
    }
    public void LockScreen(string message)
    {
        loadText = message;
        lockScreen = true;
    }
    IEnumerator animateLoadScreen()
    {
        if (isActive)
        {
            // Alpha steps by 0.05 every 0.1 seconds, from 0.5 down to about 0.1 and back up, so
            // one cycle lasts about two seconds; the image keeps its own RGB while the text takes
            // loadingTextColor's.
            for (float i = 0.5f; i > 0.05f; i -= 0.05f)
            {

                loadI.color = new Color(loadI.color.r, loadI.color.g, loadI.color.b, i);

                loadT.color = new Color(loadingTextColor.r, loadingTextColor.g, loadingTextColor.b, i);
                yield return new WaitForSeconds(0.1f);
            }
            for (float i = .05f; i < 0.5f; i += 0.05f)
            {
                loadI.color = new Color(loadI.color.r, loadI.color.g, loadI.color.b, i);
                loadT.color = new Color(loadingTextColor.r, loadingTextColor.g, loadingTextColor.b, i);


                yield return new WaitForSeconds(0.1f);
            }
            // The coroutine starts itself again for the next cycle, and stops only when isActive
            // is false at the start of a cycle or when coroutines are stopped.
            StartCoroutine(animateLoadScreen());
        }
    }
}
