/*
 * Extends ScrollRect so that dragging the scroll view sets the static
 * CardCollectionsManager.isScrolling flag when the drag begins and clears it when the drag ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModifiedScrollRect : ScrollRect
{
    public CardCollectionsManager cCManager;
    void Start()
    {
    }

    public override void OnBeginDrag(UnityEngine.EventSystems.PointerEventData data)
    {
        base.OnBeginDrag(data);
        // The flag is static, so it is shared across all instances, not stored on cCManager.
        CardCollectionsManager.isScrolling = true;
    }

    public override void OnEndDrag(UnityEngine.EventSystems.PointerEventData data)
    {
        base.OnEndDrag(data);
        CardCollectionsManager.isScrolling = false;
    }

    public override void OnDrag(UnityEngine.EventSystems.PointerEventData data)
    {
        base.OnDrag(data);
    }
}
