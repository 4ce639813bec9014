/*
 * Event-system receiver for two-finger pinch steps, dispatched like Unity's built-in handler
 * interfaces.
 */
using UnityEngine.EventSystems;

namespace Undead.HiddenObjects
{
    public interface IPinchHandler : IEventSystemHandler
    {
        void OnPinch(PinchRotateEventData eventData);
    }
}
