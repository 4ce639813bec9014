/*
 * Shows a session's list of objects to find at full opacity, holds it for one second, then fades
 * it out over one second, hides it and invokes the callback. Enable activates the object before
 * StartCoroutine, because a coroutine cannot start on an inactive object.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Undead.HiddenObjects
{
    public class HiddenObjectsInstructionsPanel : MonoBehaviour
    {
        private const float WaitDuration = 1f;
        private const float FadeDuration = 1f;
        private const float FadeStepDuration = 0.013333334f;

        [SerializeField] private HiddenObjectsToFindPanel hiddenObjectsToFindPanel;
        [SerializeField] private CanvasGroup canvasGroup;

        public void Enable(HiddenObjectsSession session, Action callback)
        {
            gameObject.SetActive(true);

            hiddenObjectsToFindPanel.Enable(session);

            canvasGroup.alpha = 1f;

            StartCoroutine(Disable(callback));
        }

        public IEnumerator Disable(Action callback)
        {
            yield return new WaitForSeconds(WaitDuration);

            // Decrease alpha

            float elapsedTime = 0f;

            while (elapsedTime < FadeDuration)
            {
                elapsedTime += FadeStepDuration;

                // Each step adds about 1/75 second, so after the first step alpha is about 0.987,
                // and the loop ends after roughly 75 steps with alpha near zero.
                canvasGroup.alpha = 1f - (elapsedTime / FadeDuration);

                yield return new WaitForSeconds(FadeStepDuration);
            }

            gameObject.SetActive(false);

            if (callback != null)
            {
                callback();
            }
        }
    }
}
