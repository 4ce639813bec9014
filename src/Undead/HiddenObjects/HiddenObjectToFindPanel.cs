/*
 * Shows one object the player still has to find as a sprite and reports presses on it. The owner
 * passes callbacks through Initialize, Enable binds an object and shows the panel, and pointer
 * down and up are forwarded to those callbacks, with the down callback receiving the bound object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Undead.HiddenObjects
{
    public class HiddenObjectToFindPanel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Image hiddenObjectImage;

        private Action<HiddenObject> onPointerDown;
        private Action onPointerUp;

        private HiddenObject hiddenObject;

        public void Initialize(Action<HiddenObject> onPointerDown, Action onPointerUp)
        {
            this.onPointerDown = onPointerDown;
            this.onPointerUp = onPointerUp;
        }

        public void Enable(HiddenObject hiddenObject)
        {
            gameObject.SetActive(true);

            this.hiddenObject = hiddenObject;

            // The sprite is looked up by the object's index into the shared sprite bank.
            hiddenObjectImage.sprite = SpritesBank.Sprites[hiddenObject.SpriteIndex];
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (onPointerDown != null)
            {
                // Passes whichever object the last Enable bound; before any Enable this is null.
                onPointerDown(hiddenObject);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (onPointerUp != null)
            {
                onPointerUp();
            }
        }
    }
}
