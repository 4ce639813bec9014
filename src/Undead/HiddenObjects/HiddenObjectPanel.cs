using UnityEngine;
using UnityEngine.UI;

namespace Undead.HiddenObjects
{
    /// <summary>
    /// One object drawn in the scene; its image is a child so a raycast hit on the image leads back
    /// here through the parent. Found objects are tinted, and a hint ring of the given size shows
    /// while the object is pressed in the to-find strip.
    /// </summary>
    public class HiddenObjectPanel : MonoBehaviour
    {
        [SerializeField] private Image hiddenObjectImage;
        [SerializeField] private Image hintImage;

        public HiddenObject HiddenObject { get; private set; }

        public void Enable(HiddenObject hiddenObject, bool found, float hintSize, HiddenObjectsSceneStyle sceneStyle)
        {
            gameObject.SetActive(true);

            HiddenObject = hiddenObject;

            // SpriteIndex must be a valid index into SpritesBank.Sprites or this throws.
            hiddenObjectImage.sprite = SpritesBank.Sprites[hiddenObject.SpriteIndex];
            hiddenObjectImage.color = found ? sceneStyle.FoundColor : Color.white;

            hintImage.gameObject.SetActive(hintSize > 0f);
            hintImage.color = sceneStyle.HintColor;
            hintImage.transform.localScale = Vector3.one * hintSize;
        }
    }
}
