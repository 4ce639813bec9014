/*
 * Modal panel with a restart button. Enable stores an optional callback and shows the panel, and a
 * tap runs that callback, then hides the panel and clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class InvalidTokenPanel : MonoBehaviour
{
    [SerializeField]
    Button restartButton;

    Action onRestartButtonTapped;

    void Awake()
    {
        restartButton.onClick.AddListener(OnRestartButtonTapped);
    }

    void OnRestartButtonTapped()
    {
        if(onRestartButtonTapped != null)
            onRestartButtonTapped.Invoke();
        Disable();
    }

    public void Enable(Action onRestartButtonTapped = null)
    {
        this.onRestartButtonTapped = onRestartButtonTapped;
        gameObject.SetActive(true);
        // Assumes the parent has a Canvas. A sorting order of 100 draws it above canvases with a
        // lower order.
        transform.parent.GetComponent<Canvas>().sortingOrder = 100;
    }

    public void Disable()
    {
        gameObject.SetActive(false);
        onRestartButtonTapped = null;
    }
}
