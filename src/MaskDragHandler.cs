/*
 * Forwards UI drag events to maskEditor, converting each screen pointer position into the local
 * space of its canvasRect with the camera that pressed: begin calls StartDrag, each move calls
 * UpdateDrag, and the end calls EndDrag without a position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MaskDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public MaskEditor maskEditor;

    private Vector2 startMousePos;

    public void OnBeginDrag(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(maskEditor.canvasRect, eventData.position, eventData.pressEventCamera, out startMousePos);
        maskEditor.StartDrag(startMousePos);
    }

    public void OnDrag(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(maskEditor.canvasRect, eventData.position, eventData.pressEventCamera, out Vector2 localPos);
        maskEditor.UpdateDrag(localPos);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        maskEditor.EndDrag();
    }
}
