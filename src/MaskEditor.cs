/*
 * Lets the user frame a crop rectangle over a displayed photo and cut that region out as a new
 * texture. The rectangle is kept in rect, in the canvas's local units, and every operation shares
 * it. Generated corner handles and an invisible drag area get a reference to this editor. The
 * StartResize/UpdateResize/EndResize and StartDrag/UpdateDrag/EndDrag methods apply pointer deltas
 * to a snapshot of rect, clamp it to the photo's on-screen bounds and re-sync the visuals through
 * UpdateMaskUI. OnMaskChanged fires when a gesture ends, when the photo loads and on SetMaskRect.
 * CutMask maps rect to texture pixels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MaskEditor : MonoBehaviour
{
	[Header("Ссылки")]
	public RectTransform canvasRect;
	public RawImage photoDisplay;
	public Image maskOverlay;
	
	[Header("Материалы")]
	public Material stencilWriteMaterial;
	public Material holeOverlayMaterial;

	[Header("Настройки")]
	public float minSize = 20f;
	public float handleSize = 30f;
	public Color handleColor = Color.white;
	public Color handleHoverColor = Color.yellow;
	public Sprite handleSprite;
	public Vector4 raycastPadding = Vector4.zero;
	
	private Rect rect;
	private List<RectTransform> handles = new();
	private RectTransform maskDragArea;
	private RectTransform maskAreaVisual;
	
	// События
	public Action<Rect> OnMaskChanged;
	public Action<Texture2D> OnMaskCut;
	
	void Start()
	{
		if (maskOverlay != null && holeOverlayMaterial != null)
		{
			maskOverlay.material = holeOverlayMaterial;
		}

		// Создаём ручки и зону для перетаскивания
		CreateHandles();
		
		// Подписываемся на события фото
		var photoLoader = GetComponent<PhotoLoader>();
		if (photoLoader != null)
		{
			photoLoader.OnPhotoLoaded += OnPhotoLoaded;
		}
		
		// Если фото уже есть - устанавливаем маску
		if (photoDisplay != null && photoDisplay.texture != null)
		{
			// Runs after CreateHandles because UpdateMaskUI writes to the RectTransforms created
			// there.
			SetMaskToPhoto();
		}
	}

	void OnDestroy()
	{
		var photoLoader = GetComponent<PhotoLoader>();
		if (photoLoader != null)
		{
			photoLoader.OnPhotoLoaded -= OnPhotoLoaded;
		}
	}

	void OnPhotoLoaded(Texture2D texture)
	{
		SetMaskToPhoto();
	}

	void SetMaskToPhoto()
	{
		if (photoDisplay == null || photoDisplay.texture == null) return;
		
		// Размер фото на экране
		Vector2 photoMin = GetPhotoMin();
		Vector2 photoMax = GetPhotoMax();
		Vector2 photoSize = photoMax - photoMin;
		
		// Ставим маску
		RectTransform maskRT = maskOverlay.rectTransform;
		// Centre anchors and pivot make anchoredPosition the photo's midpoint in canvas-local
		// units, so the overlay covers exactly the photo.
		maskRT.anchorMin = new Vector2(0.5f, 0.5f);
		maskRT.anchorMax = new Vector2(0.5f, 0.5f);
		maskRT.pivot = new Vector2(0.5f, 0.5f);
		maskRT.anchoredPosition = (photoMin + photoMax) / 2;
		maskRT.sizeDelta = photoSize;
		
		// Размер маски
		float fixedMargin = 40;
		// Insets rect 40 units on each side; a photo spanning (-400,-300) to (400,300) gives x
		// -360, y -260, width 720, height 520.
		rect = new Rect(
			photoMin.x + fixedMargin, 
			photoMin.y + fixedMargin, 
			photoSize.x - fixedMargin * 2,
			photoSize.y - fixedMargin * 2
		);

		// Обновляем UI
		UpdateMaskUI();
		OnMaskChanged?.Invoke(rect);
	}
	
	void CreateHandles()
	{
		if (maskOverlay == null)
		{
			Debug.LogError("MaskEditor: maskOverlay is not assigned!");
			return;
		}
		
		Transform overlayParent = maskOverlay.transform.parent;
		int overlaySiblingIndex = maskOverlay.transform.GetSiblingIndex();

		// ========== МАСКА ==========
		GameObject maskGO = new GameObject("MaskAreaVisual");
		maskGO.layer = LayerMask.NameToLayer(TagManager.LAYER_UI);
		maskGO.transform.SetParent(overlayParent, false);
		// Inserting at the overlay's sibling index makes this visual render just before the
		// overlay, which moves one place later.
		maskGO.transform.SetSiblingIndex(overlaySiblingIndex);
		
		Image maskImage = maskGO.AddComponent<Image>();
		maskImage.color = Color.white;
		maskImage.material = stencilWriteMaterial;
		maskImage.raycastTarget = false;

		RectTransform maskRT = maskGO.GetComponent<RectTransform>();
		maskRT.anchorMin = new Vector2(0.5f, 0.5f);
		maskRT.anchorMax = new Vector2(0.5f, 0.5f);
		// A zero pivot makes anchoredPosition the bottom-left corner, matching rect.x and rect.y;
		// the drag area below uses the same setup.
		maskRT.pivot = Vector2.zero;

		maskAreaVisual = maskRT;

		// ========== УГЛОВЫЕ РУЧКИ ==========
		string[] cornerNames = {"TL", "TR", "BR", "BL"};

		// Index order TL, TR, BR, BL is the cornerIndex that UpdateHandlePositions and
		// UpdateResize switch on.
		for (int i = 0; i < cornerNames.Length; i++)
		{
			GameObject handleGO = new GameObject("Handle_" + cornerNames[i]);
			handleGO.layer = LayerMask.NameToLayer(TagManager.LAYER_UI);
			handleGO.transform.SetParent(overlayParent, false);
			handleGO.transform.SetAsLastSibling();

			Image img = handleGO.AddComponent<Image>();
			img.color = handleColor;
			img.raycastTarget = true;
			if (handleSprite != null) img.sprite = handleSprite;

			RectTransform rt = handleGO.GetComponent<RectTransform>();
			rt.anchorMin = new Vector2(0.5f, 0.5f);
			rt.anchorMax = new Vector2(0.5f, 0.5f);
			rt.pivot = new Vector2(0.5f, 0.5f);
			rt.sizeDelta = new Vector2(handleSize, handleSize);

			CornerHandle handle = handleGO.AddComponent<CornerHandle>();
			handle.maskEditor = this;
			handle.cornerIndex = i;

			handles.Add(rt);
		}

		// ========== ОБЛАСТЬ ДЛЯ ПЕРЕТАСКИВАНИЯ ==========
		GameObject dragGO = new GameObject("MaskDrag");
		dragGO.layer = LayerMask.NameToLayer(TagManager.LAYER_UI);
		dragGO.transform.SetParent(overlayParent, false);
		// Created last, the fully transparent drag area sits above the handles. Where they
		// overlap, it receives the pointer first, and raycastPadding adjusts its hit area.
		dragGO.transform.SetAsLastSibling();

		Image dragImage = dragGO.AddComponent<Image>();
		dragImage.color = new Color(1, 1, 1, 0.0f);
		dragImage.raycastTarget = true;
		dragImage.raycastPadding = raycastPadding;
		
		maskDragArea = dragGO.GetComponent<RectTransform>();
		maskDragArea.anchorMin = new Vector2(0.5f, 0.5f);
		maskDragArea.anchorMax = new Vector2(0.5f, 0.5f);
		maskDragArea.pivot = Vector2.zero;
		
		MaskDragHandler dragHandler = dragGO.AddComponent<MaskDragHandler>();
		dragHandler.maskEditor = this;
		
		// rect is still a zero rect here, so all handles start at the local origin until a photo
		// sets the mask.
		UpdateHandlePositions();
	}
	
	void UpdateHandlePositions()
	{
		// Covers the case where CreateHandles returned early and no handles exist.
		if (handles.Count != 4) return;
		
		handles[0].anchoredPosition = new Vector2(rect.xMin, rect.yMax); // TL
		handles[1].anchoredPosition = new Vector2(rect.xMax, rect.yMax); // TR
		handles[2].anchoredPosition = new Vector2(rect.xMax, rect.yMin); // BR
		handles[3].anchoredPosition = new Vector2(rect.xMin, rect.yMin); // BL
	}
	
	void UpdateMaskUI()
	{
		// Маска в текущей позиции
		maskAreaVisual.anchoredPosition = new Vector2(rect.x, rect.y);
		maskAreaVisual.sizeDelta = new Vector2(rect.width, rect.height);
		
		// Зона перетаскивания
		maskDragArea.anchoredPosition = new Vector2(rect.x, rect.y);
		maskDragArea.sizeDelta = new Vector2(rect.width, rect.height);
		
		// Ручки
		UpdateHandlePositions();
	}

	// ========== ВЫЧИСЛЕНИЕ ПОЗИЦИИ ФОТО ==========

	public Vector2 GetPhotoMin()
	{
		Vector3[] corners = new Vector3[4];
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0 is the
		// minimum and index 2 is the maximum. The null camera treats the corner as a screen
		// position, as on an overlay canvas.
		photoDisplay.rectTransform.GetWorldCorners(corners);

		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, corners[0], null, out Vector2 localMin);
		return localMin;
	}

	public Vector2 GetPhotoMax()
	{
		Vector3[] corners = new Vector3[4];
		photoDisplay.rectTransform.GetWorldCorners(corners);

		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, corners[2], null, out Vector2 localMax);
		return localMax;
	}
	

	// ========== ИЗМЕНЕНИЕ РАЗМЕРА ==========
	public void StartResize(int cornerIndex, Vector2 mousePos)
	{
		// Snapshots rect and pointer, so each update applies the total delta to this start state
		// instead of adding per-frame changes.
		dragStartRect = rect;
		dragStartMouse = mousePos;
		activeCorner = cornerIndex;
		isResizing = true;
	}
	
	int activeCorner = -1;
	bool isResizing = false;
	Rect dragStartRect;
	Vector2 dragStartMouse;

	public void UpdateResize(Vector2 mousePos)
	{
		if (!isResizing) return;

		Vector2 delta = mousePos - dragStartMouse;
		Rect newRect = dragStartRect;

		// Canvas y grows upward, so top corners change only the height, while bottom corners move
		// y and shrink the height. For example, corner 0 dragged by (30,-10) from (0,0,100,100)
		// gives (30,0,70,90).
		switch (activeCorner)
		{
			case 0: // ЛЕВЫЙ ВЕРХ
				newRect.x += delta.x;
				newRect.width -= delta.x;
				newRect.height += delta.y;
				break;
				
			case 1: // ПРАВЫЙ ВЕРХ
				newRect.width += delta.x;
				newRect.height += delta.y;
				break;
				
			case 2: // ПРАВЫЙ НИЗ
				newRect.width += delta.x;
				newRect.y += delta.y;
				newRect.height -= delta.y;
				break;
				
			case 3: // ЛЕВЫЙ НИЗ
				newRect.x += delta.x;
				newRect.width -= delta.x;
				newRect.y += delta.y;
				newRect.height -= delta.y;
				break;
		}

		// Минимальный размер
		if (newRect.width < minSize)
		{
			newRect.width = minSize;
			// Corners 0 and 3 move the left edge, so x is re-pinned to keep the right edge fixed:
			// start x 0, width 100 and minSize 20 give x 80.
			if (activeCorner == 0 || activeCorner == 3)
				newRect.x = dragStartRect.x + dragStartRect.width - minSize;
		}
		
		if (newRect.height < minSize)
		{
			newRect.height = minSize;
			// Corners 2 and 3 move the bottom edge, so y is re-pinned the same way to keep the top
			// edge fixed.
			if (activeCorner == 2 || activeCorner == 3)
				newRect.y = dragStartRect.y + dragStartRect.height - minSize;
		}

		// Границы фото
		Vector2 photoMin = GetPhotoMin();
		Vector2 photoMax = GetPhotoMax();
		
		// Clamps to the photo after the size limit, so at a photo edge the size can drop below
		// minSize. Clamping a left or bottom edge keeps the opposite edge where it is.
		if (newRect.x < photoMin.x) newRect.xMin = photoMin.x;
		if (newRect.y < photoMin.y) newRect.yMin = photoMin.y;
		// Overflow past the right or top trims the size rather than shifting the rect.
		if (newRect.x + newRect.width > photoMax.x) newRect.width = photoMax.x - newRect.x;
		if (newRect.y + newRect.height > photoMax.y) newRect.height = photoMax.y - newRect.y;

		rect = newRect;
		UpdateMaskUI();
	}
	
	public void EndResize()
	{
		isResizing = false;
		// Listeners hear about a resize only when it ends, not on each update.
		OnMaskChanged?.Invoke(rect);
	}

	// ========== ПЕРЕТАСКИВАНИЕ МАСКИ ==========
	
	bool isDragging = false;
	Vector2 dragStartPos;

	public void StartDrag(Vector2 mousePos)
	{
		isDragging = true;
		dragStartPos = mousePos;
		dragStartRect = rect;
	}
	
	public void UpdateDrag(Vector2 mousePos)
	{
		if (!isDragging) return;
		
		Vector2 delta = mousePos - dragStartPos;
		// The size stays fixed and only the position follows the pointer.
		rect = new Rect(
			dragStartRect.x + delta.x,
			dragStartRect.y + delta.y,
			dragStartRect.width,
			dragStartRect.height
		);
		
		// Границы фото
		Vector2 photoMin = GetPhotoMin();
		Vector2 photoMax = GetPhotoMax();
		if (rect.x < photoMin.x) rect.x = photoMin.x;
		if (rect.y < photoMin.y) rect.y = photoMin.y;
		// The max-side checks run last, so a rect larger than the photo ends flush with the right
		// or top edge and extends past the left or bottom.
		if (rect.x + rect.width > photoMax.x) rect.x = photoMax.x - rect.width;
		if (rect.y + rect.height > photoMax.y) rect.y = photoMax.y - rect.height;
		
		UpdateMaskUI();
	}

	public void EndDrag()
	{
		isDragging = false;
		OnMaskChanged?.Invoke(rect);
	}

	// ========== GETTERS/SETTERS ==========
	
	public Rect GetMaskRect() => rect;

	/// <summary>
	/// Takes the rect as given, without the minimum size or photo clamping the gestures apply, and
	/// notifies listeners at once.
	/// </summary>
	public void SetMaskRect(Rect newRect)
	{
		rect = newRect;
		UpdateMaskUI();
		OnMaskChanged?.Invoke(rect);
	}

	// ========== ВЫРЕЗАНИЕ ==========
	
	public Texture2D CutMask()
	{
		if (photoDisplay == null || photoDisplay.texture == null)
		{
			Debug.LogWarning("Нет фото для вырезания!");
			return null;
		}
		
		Texture2D sourceTexture = photoDisplay.texture as Texture2D;
		if (sourceTexture == null)
		{
			Debug.LogWarning("Фото не является Texture2D!");
			return null;
		}
		
		// Позиция фото в координатах Canvas
		Vector2 photoMin = GetPhotoMin();
		Vector2 photoMax = GetPhotoMax();
		Vector2 photoSize = photoMax - photoMin;

		// Относительная позиция маски внутри фото
		float relX = (rect.x - photoMin.x) / photoSize.x;
		float relY = (rect.y - photoMin.y) / photoSize.y;
		float relWidth = rect.width / photoSize.x;
		float relHeight = rect.height / photoSize.y;
		
		// Координаты текстуры
		int texX = Mathf.RoundToInt(relX * sourceTexture.width);
		int texY = Mathf.RoundToInt(relY * sourceTexture.height);
		int texWidth = Mathf.RoundToInt(relWidth * sourceTexture.width);
		int texHeight = Mathf.RoundToInt(relHeight * sourceTexture.height);
		
		// Границы
		texX = Mathf.Clamp(texX, 0, sourceTexture.width - 1);
		texY = Mathf.Clamp(texY, 0, sourceTexture.height - 1);
		texWidth = Mathf.Clamp(texWidth, 1, sourceTexture.width - texX);
		texHeight = Mathf.Clamp(texHeight, 1, sourceTexture.height - texY);
		
		// Вырезаем
		Color[] pixels = sourceTexture.GetPixels(texX, texY, texWidth, texHeight);
		Texture2D resultTexture = new Texture2D(texWidth, texHeight);
		resultTexture.SetPixels(pixels);
		resultTexture.Apply();
		
		Debug.Log($"Вырезана область: {texWidth}x{texHeight}");
		
		// Subscribers receive the same texture instance that is returned.
		OnMaskCut?.Invoke(resultTexture);
		return resultTexture;
	}
}
