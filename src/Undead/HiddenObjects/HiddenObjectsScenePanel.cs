/*
 * Displays a session's scene inside a content container that can be panned through a scroll rect
 * and pinch-zoomed: the background sprite, one panel per hidden object and one marker per missed
 * click. Enable resets position and zoom and rebuilds the children, while UpdateContent only
 * rebuilds them. Each child list is first resized to the session's count by adding or destroying
 * entries at the end, then every entry is refreshed by index. A click that is neither a drag nor
 * part of a pinch raycasts under the pointer and reports the hit objects and the local click point
 * to the callback set in Initialize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Undead.HiddenObjects
{
    public class HiddenObjectsScenePanel : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerClickHandler, IPinchHandler
    {
        [SerializeField] private GameObject missedClickImagePrefab;
        [SerializeField] private GameObject hiddenObjectPanelPrefab;

        [SerializeField] private RectTransform contentContainer;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private ScrollRect scrollRect;

        /// <summary>
        /// Receives the objects hit by a click and the click point in the content container's local
        /// space.
        /// </summary>
        private Action<List<HiddenObject>, Vector2> onBackgroundClicked;

        private List<HiddenObjectPanel> hiddenObjectPanels = new List<HiddenObjectPanel>();
        private List<Image> missedClickImages = new List<Image>();

        /// <summary>
        /// Smallest zoom at which the content covers the whole panel; pinch zoom is clamped between
        /// this and four times it.
        /// </summary>
        private float minScale;
        private static float MaxDragThreshold = 25f;
        /// <summary>
        /// Pointer movement summed since the last pointer down; once it is above MaxDragThreshold,
        /// the gesture counts as a drag.
        /// </summary>
        private float dragThreshold = 0f;

        /// <summary>
        /// Both flags are reset on pointer down, and while either is set, the click that ends the
        /// gesture is ignored.
        /// </summary>
        private bool onDrag = false;
        private bool onZoom = false;

        public void Initialize(Action<List<HiddenObject>, Vector2> onBackgroundClicked)
        {
            this.onBackgroundClicked = onBackgroundClicked;
        }

        public void Enable(HiddenObjectsSession session, HiddenObjectsSceneStyle sceneStyle)
        {
            // Enable scene

            backgroundImage.sprite = SpritesBank.Sprites[session.Scene.SpriteIndex];
            backgroundImage.SetNativeSize();

            // Enable hidden objects

            CalculateMinScale();

            // The scale is computed after the new sprite is set, and the container is reset to the
            // origin at minimum scale, so each Enable starts fully zoomed out.
            contentContainer.localPosition = Vector3.zero;
            contentContainer.localScale = Vector3.one * minScale;

            SyncHiddenObjectPanels(session.Scene.HiddenObjects.Count);
            // Update must follow Sync because it indexes the session's lists by panel index, so
            // the panel count has to match the object count first.
            UpdateHiddenObjectPanels(session.Scene.HiddenObjects, session.HiddenObjectsFound, session.VisibleObjects, session.HintSizes, sceneStyle);

            SyncMissedClicksImages(session.MissedClicks.Count);
            UpdateMissedClicksImages(session.MissedClicks);
        }

        public void UpdateContent(HiddenObjectsSession session, HiddenObjectsSceneStyle sceneStyle)
        {
            SyncHiddenObjectPanels(session.Scene.HiddenObjects.Count);
            UpdateHiddenObjectPanels(session.Scene.HiddenObjects, session.HiddenObjectsFound, session.VisibleObjects, session.HintSizes, sceneStyle);

            SyncMissedClicksImages(session.MissedClicks.Count);
            UpdateMissedClicksImages(session.MissedClicks);
        }

        /// <summary>
        /// Picks the scale that makes the content cover the panel along both axes. For a 1920x1080
        /// panel (ratio 1.78) and 2000x1000 content (ratio 2), the panel is relatively taller, so
        /// the height rule gives 1080/1000 = 1.08, and the scaled width of 2160 still fills 1920.
        /// </summary>
        private void CalculateMinScale()
        {
            RectTransform rectTransform = transform as RectTransform;

            float sceneRatio = rectTransform.rect.width / rectTransform.rect.height;
            float contentRatio = contentContainer.sizeDelta.x / contentContainer.sizeDelta.y;

            if (sceneRatio > contentRatio)
            {
                minScale = rectTransform.rect.width / contentContainer.sizeDelta.x;
            }
            else
            {
                minScale = rectTransform.rect.height / contentContainer.sizeDelta.y;
            }
        }

        private void UpdateHiddenObjectPanels(List<HiddenObject> hiddenObjects, List<HiddenObject> hiddenObjectsFound, List<HiddenObject> visibleOjbects, Dictionary<HiddenObject, float> hintSizes, HiddenObjectsSceneStyle sceneStyle)
        {
            for (int i = 0; i < hiddenObjectPanels.Count; i++)
            {
                // A panel is shown as found only when its object is in both the found list and the
                // visible list; objects without a hint size get 0.
                hiddenObjectPanels[i].Enable(hiddenObjects[i], hiddenObjectsFound.Contains(hiddenObjects[i]) && visibleOjbects.Contains(hiddenObjects[i]), hintSizes.ContainsKey(hiddenObjects[i]) ? hintSizes[hiddenObjects[i]] : 0f, sceneStyle);
            }
        }

        /// <summary>
        /// Adds or removes one panel at a time until the counts match: with 5 panels and 3 objects
        /// the difference is 2, so the last two panels are destroyed.
        /// </summary>
        private void SyncHiddenObjectPanels(int hiddenObjectsCount)
        {
            int difference = Mathf.Abs(hiddenObjectsCount - hiddenObjectPanels.Count);

            for (int i = 0; i < difference; i++)
            {
                if (hiddenObjectsCount > hiddenObjectPanels.Count)
                {
                    AddHiddenObjectPanel();
                }
                else
                {
                    RemoveHiddenObjectPanel();
                }
            }
        }

        private void AddHiddenObjectPanel()
        {
            HiddenObjectPanel hiddenObjectPanel = Instantiate(hiddenObjectPanelPrefab).GetComponent<HiddenObjectPanel>();

            // Passing false keeps the prefab's local position, rotation and scale under the new
            // parent, so the panel scales with the zoomed container.
            hiddenObjectPanel.transform.SetParent(contentContainer, false);
            
            hiddenObjectPanels.Add(hiddenObjectPanel);
        }

        private void RemoveHiddenObjectPanel()
        {
            HiddenObjectPanel hiddenObjectPanel = hiddenObjectPanels[hiddenObjectPanels.Count - 1];

            hiddenObjectPanels.Remove(hiddenObjectPanel);

            Destroy(hiddenObjectPanel.gameObject);
        }

        private void UpdateMissedClicksImages(List<Vector2> missedClicks)
        {
            for (int i = 0; i < missedClickImages.Count; i++)
            {
                // Click points are stored in the container's local space, so they map straight to
                // local positions and move with pan and zoom.
                missedClickImages[i].transform.localPosition = missedClicks[i];
            }
        }

        private void SyncMissedClicksImages(int missedClicksCount)
        {
            int difference = Mathf.Abs(missedClicksCount - missedClickImages.Count);

            for (int i = 0; i < difference; i++)
            {
                if (missedClicksCount > missedClickImages.Count)
                {
                    AddMissedClickImage();
                }
                else
                {
                    RemoveMissedClickImage();
                }
            }
        }

        private void AddMissedClickImage()
        {
            Image missedClickImage = Instantiate(missedClickImagePrefab).GetComponent<Image>();

            missedClickImage.transform.SetParent(contentContainer, false);

            missedClickImages.Add(missedClickImage);

            missedClickImage.gameObject.SetActive(true);
        }

        private void RemoveMissedClickImage()
        {
            Image missedClickImage = missedClickImages[missedClickImages.Count - 1];

            missedClickImages.Remove(missedClickImage);

            Destroy(missedClickImage.gameObject);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks that end a drag or a pinch are ignored, so panning and zooming count neither
            // as misses nor as finds.
            if (!onDrag && !onZoom)
            {
                // Retrieve raycast results

                List<RaycastResult> raycastResults = new List<RaycastResult>();

                // Collects every UI element under the pointer, not just the topmost one, so
                // overlapping hidden objects are all reported.
                EventSystem.current.RaycastAll(eventData, raycastResults);

                List<HiddenObject> clickedObjects = new List<HiddenObject>();
                Vector2 missedClickPoint = Vector2.zero;

                for (int i = 0; i < raycastResults.Count; i++)
                {
                    // Is the background (not hitting the UI)

                    if (raycastResults[i].gameObject.name == gameObject.name)
                    {
                        // Cal exact position

                        RectTransformUtility.ScreenPointToLocalPointInRectangle(contentContainer, eventData.position, eventData.pressEventCamera, out missedClickPoint);
                    }

                    // Get hidden object panel

                    HiddenObjectPanel hiddenObjectPanel = raycastResults[i].gameObject.transform.parent.GetComponent<HiddenObjectPanel>();

                    // Hits are matched through the hit element's parent, so only elements sitting
                    // directly under a HiddenObjectPanel count as hidden objects.
                    if (hiddenObjectPanel != null)
                    {
                        // Add hit object

                        clickedObjects.Add(hiddenObjectPanel.HiddenObject);
                    }
                }

                // Move to analyse

                if (onBackgroundClicked != null)
                {
                    // The point stays at zero when no hit had this panel's name.
                    onBackgroundClicked(clickedObjects, missedClickPoint);
                }
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Record drag threshold

            if (!onDrag)
            {
                // For example, moves of 10, 10 and 10 pixels sum to 30, which passes 25 and marks
                // a drag.
                dragThreshold += eventData.delta.magnitude;

                if (dragThreshold > MaxDragThreshold)
                {
                    onDrag = true;
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            dragThreshold = 0f;
            
            onDrag = false;
            onZoom = false;
        }

        public void OnPinch(PinchRotateEventData eventData)
        {
            onZoom = true;

            // Calculate min and max size

            float minSize = minScale;
            // Zoom is limited to four times the fitted scale.
            float maxSize = minScale * 4f;

            // Change scale

            float zoomed = contentContainer.localScale.x + (2f * eventData.delta) / (transform as RectTransform).rect.width;

            // The pinch delta is scaled by twice the inverse of the panel width, so a delta of 50
            // on a 1000-wide panel adds 0.1 to the scale before clamping.
            contentContainer.localScale = Vector3.one * Mathf.Clamp(zoomed, minSize, maxSize);

            // Avoid empty parts

            Canvas.ForceUpdateCanvases();

            // The forced canvas update lets the scroll rect see the new size, and clamping the
            // normalized positions to 0..1 pulls the content back inside the viewport after
            // zooming out.
            scrollRect.horizontalNormalizedPosition = Mathf.Clamp(scrollRect.horizontalNormalizedPosition, 0f, 1f);
            scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0f, 1f);
        }
    }
}
