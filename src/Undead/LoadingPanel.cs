using UnityEngine;
using UnityEngine.UI;

namespace Undead {
    /// <summary>
    /// A loading screen that only toggles its own game object and holds no state.
    /// </summary>
    public class LoadingPanel : MonoBehaviour
    {
        public LoadingPanel(){}

        /// <summary>
        /// Enables the game object.
        /// </summary>
        public void Enable()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Disables the game object.
        /// </summary>
        public void Disable()
        {
            gameObject.SetActive(false);
        }
    }
}
