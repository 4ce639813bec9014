using System.Collections.Generic;
using UnityEngine;

namespace Undead.HiddenObjects
{
    /// <summary>
    /// Sprites of the hidden-objects game by index (backgrounds and objects share the list).
    /// </summary>
    public static class SpritesBank
    {
        public static List<Sprite> Sprites = new List<Sprite>();
    }
}
