using UnityEngine;

namespace Undead.HiddenObjects
{
    /// <summary>
    /// How a scene draws its objects: the tint of a found object and of the hint ring.
    /// </summary>
    public class HiddenObjectsSceneStyle
    {
        public Color FoundColor = new Color(1f, 1f, 1f, 0.35f);
        public Color HintColor = new Color(1f, 0.85f, 0.2f, 0.8f);
    }
}
