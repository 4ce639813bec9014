namespace Undead.HiddenObjects
{
    /// <summary>
    /// One object placed in a hidden-objects scene, drawn with SpritesBank.Sprites[SpriteIndex].
    /// </summary>
    public class HiddenObject
    {
        public int SpriteIndex;

        public HiddenObject(int spriteIndex)
        {
            SpriteIndex = spriteIndex;
        }
    }
}
