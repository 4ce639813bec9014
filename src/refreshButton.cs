/*
 * Caches the button and its child text label when the object starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class refreshButton : MonoBehaviour
{
    Button rButton;
    Text rTimerText;

    // Use this for initialization
    void Start()
    {
        rButton = GetComponent<Button>();
        rTimerText = GetComponentInChildren<Text>();
    }
}
