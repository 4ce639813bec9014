/*
 * Fills a scroll list with one panel per object still to find and shows left and right arrows when
 * the list is wider than its view. Initialize stores the press callbacks that each newly created
 * panel receives. Enable resizes the list to the session's count by adding or destroying panels at
 * the end, binds each panel to its object by index, then refreshes the arrows. A listener added in
 * Awake also refreshes the arrows on every scroll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Undead.HiddenObjects
{
    public class HiddenObjectsToFindPanel : MonoBehaviour
    {
        [SerializeField] private GameObject hiddenObjectToFindPanelPrefab;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private Image leftArrowImage;
        [SerializeField] private Image rightArrowImage;

        private Action<HiddenObject> onPointerDown;
        private Action onPointerUp;

        private List<HiddenObjectToFindPanel> hiddenObjectToFindPanels = new List<HiddenObjectToFindPanel>();

        private void Awake()
        {
            scrollRect.onValueChanged.AddListener(OnValueChanged);
        }

        public void Initialize(Action<HiddenObject> onPointerDown, Action onPointerUp)
        {
            this.onPointerDown = onPointerDown;
            this.onPointerUp = onPointerUp;
        }

        public void Enable(HiddenObjectsSession session)
        {
            SyncHiddenObjectToFindPanels(session.HiddenObjectsToFind.Count);
            UpdateHiddenObjectPanels(session.HiddenObjectsToFind);

            // Forces a layout pass so the content width reflects added or removed panels, then
            // runs the arrow check directly instead of waiting for a scroll event.
            Canvas.ForceUpdateCanvases();

            OnValueChanged(Vector2.zero);
        }

        private void UpdateHiddenObjectPanels(List<HiddenObject> hiddenObjectsToFind)
        {
            for (int i = 0; i < hiddenObjectToFindPanels.Count; i++)
            {
                hiddenObjectToFindPanels[i].Enable(hiddenObjectsToFind[i]);
            }
        }

        /// <summary>
        /// With 2 panels and 5 objects, three panels are appended; when shrinking, panels are
        /// removed only from the tail.
        /// </summary>
        private void SyncHiddenObjectToFindPanels(int hiddenObjectsToFindCount)
        {
            int difference = Mathf.Abs(hiddenObjectsToFindCount - hiddenObjectToFindPanels.Count);

            for (int i = 0; i < difference; i++)
            {
                if (hiddenObjectsToFindCount > hiddenObjectToFindPanels.Count)
                {
                    AddHiddenObjectToFindPanel();
                }
                else
                {
                    RemoveHiddenObjectToFindPanel();
                }
            }
        }

        private void AddHiddenObjectToFindPanel()
        {
            HiddenObjectToFindPanel hiddenObjectToFindPanel = Instantiate(hiddenObjectToFindPanelPrefab).GetComponent<HiddenObjectToFindPanel>();

            hiddenObjectToFindPanel.transform.SetParent(scrollRect.content, false);

            // Each new panel gets the callbacks held at this moment; panels kept from earlier
            // Enables keep the ones they were given.
            hiddenObjectToFindPanel.Initialize(onPointerDown, onPointerUp);
            
            hiddenObjectToFindPanels.Add(hiddenObjectToFindPanel);
        }

        private void RemoveHiddenObjectToFindPanel()
        {
            HiddenObjectToFindPanel hiddenObjectToFindPanel = hiddenObjectToFindPanels[hiddenObjectToFindPanels.Count - 1];

            hiddenObjectToFindPanels.Remove(hiddenObjectToFindPanel);

            Destroy(hiddenObjectToFindPanel.gameObject);
        }

        /// <summary>
        /// Arrows show only when the content is wider than the view: the left one once the list is
        /// scrolled at least 1% from the left edge, and the right one until it is within 1% of the
        /// right edge, so both show in the middle of the list. Arrow images left unassigned are
        /// skipped.
        /// </summary>
        private void OnValueChanged(Vector2 value)
        {
            if (scrollRect.content.rect.width > (scrollRect.transform as RectTransform).rect.width)
            {
                if (leftArrowImage != null)
                {
                    leftArrowImage.gameObject.SetActive(scrollRect.normalizedPosition.x >= 0.01);
                }
                
                if (rightArrowImage != null)
                {
                    rightArrowImage.gameObject.SetActive(scrollRect.normalizedPosition.x <= 0.99);
                }
            }
            else
            {
                if (leftArrowImage != null)
                {
                    leftArrowImage.gameObject.SetActive(false);
                }
                
                if (rightArrowImage != null)
                {
                    rightArrowImage.gameObject.SetActive(false);
                }
            }
        }
    }
}
