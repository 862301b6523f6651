// Stand-in for the engine's UI (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.Events) and for TextMeshPro (TMPro): rect layout, graphics as data, buttons, and an
// event system that turns the mouse into drag events. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Laid out in its parent's rect: the anchor reference point lies between anchorMin and
    /// anchorMax (by pivot), anchoredPosition is the pivot's offset from it.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform p)
                {
                    Rect pr = p.rect;
                    size += new Vector2(pr.width * (anchorMax.x - anchorMin.x), pr.height * (anchorMax.y - anchorMin.y));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.zero;
                Rect pr = p.rect;
                float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
                float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 p = AnchorReference + anchoredPosition; return new Vector3(p.x, p.y, localPositionValue.z); }
            set { anchoredPosition = (Vector2)value - AnchorReference; localPositionValue = new Vector3(0f, 0f, value.z); }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Matrix4x4 m = localToWorldMatrix;
            corners[0] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin));
            corners[1] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax));
            corners[2] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax));
            corners[3] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin));
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>With a null camera the canvas is screen space: world units are screen pixels.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is ignored and true is always returned; Unity projects through the camera when
            // one is given and returns false when the point misses the rectangle's plane.
            localPoint = rect.worldToLocalMatrix.MultiplyPoint3x4(screenPoint);
            return true;
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public Vector4 raycastPadding;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Button : MonoBehaviour
    {
        /// <summary>
        /// Nothing in this stub invokes onClick, unlike Unity's Button, which invokes it when the
        /// button is clicked.
        /// </summary>
        [NonSerialized] public UnityEngine.Events.UnityEvent onClick = new UnityEngine.Events.UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
        /// <summary>
        /// Always null in this stub; Unity gives the camera of the raycaster that took the press,
        /// which is null for overlay canvases.
        /// </summary>
        public Camera pressEventCamera => null;
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

    /// <summary>
    /// A press picks the topmost raycast target under the pointer (last drawn in hierarchy order,
    /// raycastPadding shrinking its area); the first drag handler walking up from it gets
    /// OnBeginDrag on the first move, OnDrag on each move and OnEndDrag on release.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        GameObject handler;
        Vector2 pressPosition, lastPosition;
        bool pressed, dragging;

        void Update()
        {
            Vector2 pos = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                pressed = true;
                dragging = false;
                pressPosition = lastPosition = pos;
                handler = FindHandler(Pick(pos));
            }
            if (!pressed) return;
            if (Input.GetMouseButton(0))
            {
                // Any change of position starts the drag, unlike Unity, which waits until the
                // pointer has moved past the EventSystem's pixelDragThreshold.
                if (handler == null || pos == lastPosition) return;
                if (!dragging)
                {
                    dragging = true;
                    foreach (var h in handler.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(new PointerEventData { position = pressPosition });
                }
                lastPosition = pos;
                foreach (var h in handler.GetComponents<IDragHandler>()) h.OnDrag(new PointerEventData { position = pos });
                return;
            }
            pressed = false;
            if (dragging && handler != null)
                foreach (var h in handler.GetComponents<IEndDragHandler>()) h.OnEndDrag(new PointerEventData { position = pos });
            dragging = false;
            handler = null;
        }

        static GameObject Pick(Vector2 point)
        {
            GameObject top = null;
            foreach (GameObject root in Engine.objects.Where(o => o.transform.parent == null).ToArray())
                Walk(root.transform, point, ref top);
            return top;
        }

        static void Walk(Transform t, Vector2 point, ref GameObject top)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (Graphic g in t.gameObject.GetComponents<Graphic>())
                if (g.enabled && g.raycastTarget && Contains(g, point)) top = g.gameObject;
            foreach (Transform child in t.children.ToArray()) Walk(child, point, ref top);
        }

        static bool Contains(Graphic g, Vector2 point)
        {
            var corners = new Vector3[4];
            g.rectTransform.GetWorldCorners(corners);
            Vector4 pad = g.raycastPadding;
            return point.x >= corners[0].x + pad.x && point.x <= corners[2].x - pad.z
                && point.y >= corners[0].y + pad.y && point.y <= corners[2].y - pad.w;
        }

        static GameObject FindHandler(GameObject go)
        {
            for (Transform t = go?.transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<IDragHandler>() != null || t.gameObject.GetComponent<IBeginDragHandler>() != null) return t.gameObject;
            return null;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}
