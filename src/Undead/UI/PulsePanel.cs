using UnityEngine;
using UnityEngine.UI;

namespace Undead.UI
{
    public class PulsePanel : MonoBehaviour
    {
        [SerializeField]
        private Image pulseImage;

        public PulsePanel() { }

        /// <summary>
        /// Enables the pulse panel game object.
        /// </summary>
        /// <param name="pulse">The alpha value of the pulse image.</param>
        public void Enable(float pulse)
        {
            gameObject.SetActive(true);
            // Red stays fixed at 0.75 with no green or blue. The pulse argument sets only the
            // alpha, so 0 is invisible and 1 fully opaque.
            pulseImage.color = new Color(0.75f, 0, 0, pulse);
        }

        /// <summary>
        /// Disables the pulse panel game object.
        /// </summary>
        public void Disable()
        {
            gameObject.SetActive(false);
        }
    }
}
