using UnityEngine;
using UnityEngine.EventSystems;

public class CornerHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public MaskEditor maskEditor;
    // 0 TL, 1 TR, 2 BR, 3 BL, as in MaskEditor.UpdateResize.
    public int cornerIndex;

    public void OnBeginDrag(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(maskEditor.canvasRect, eventData.position, eventData.pressEventCamera, out Vector2 localPos);
        maskEditor.StartResize(cornerIndex, localPos);
    }

    public void OnDrag(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(maskEditor.canvasRect, eventData.position, eventData.pressEventCamera, out Vector2 localPos);
        maskEditor.UpdateResize(localPos);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        maskEditor.EndResize();
    }
}
