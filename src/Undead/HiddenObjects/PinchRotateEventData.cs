namespace Undead.HiddenObjects
{
    /// <summary>
    /// A two-finger gesture step: delta is the change in distance between the fingers, in pixels.
    /// </summary>
    public class PinchRotateEventData
    {
        public float delta;
    }
}
