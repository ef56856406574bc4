using UnityEngine;
using UnityEngine.UI;

// Engine helpers: signed Euler angles, searches of children, components added once, sizes of UI rects,
// scrolling a list to an item, the pointer position.
public static class UnityExtensions
{
	// each angle in -180..180
	public static Vector3 GetSignedEulers(Vector3 eulers)
	{
		return new Vector3(Signed(eulers.x), Signed(eulers.y), Signed(eulers.z));
	}

	private static float Signed(float angle)
	{
		angle %= 360f;
		if (angle > 180f)
			angle -= 360f;
		else if (angle < -180f)
			angle += 360f;
		return angle;
	}

	// the first child (depth first) with the name, or null
	public static Transform FindChildDeph(this Transform parent, string name)
	{
		if (parent == null)
			return null;
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name == name)
				return child;
			Transform found = FindChildDeph(child, name);
			if (found != null)
				return found;
		}
		return null;
	}

	// the first touch's position, or the mouse's when nothing touches the screen
	public static Vector2 GetFirstTouchOrMousePosition()
	{
		if (Input.touchCount > 0)
			return Input.GetTouch(0).position;
		return Input.mousePosition;
	}

	public static GameObject FindChildWithName(this GameObject go, string name)
	{
		Transform found = FindChildDeph(go.transform, name);
		return found != null ? found.gameObject : null;
	}

	// the first child (depth first) with the tag, or null
	public static Transform FindChildWithTag(this Transform parent, string tag)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.CompareTag(tag))
				return child;
			Transform found = FindChildWithTag(child, tag);
			if (found != null)
				return found;
		}
		return null;
	}

	public static T GetOrAddComponent<T>(this GameObject go) where T : Component
	{
		T component = go.GetComponent<T>();
		return component != null ? component : go.AddComponent<T>();
	}

	public static T GetOrAddComponent<T>(this Component owner) where T : Component
	{
		return owner.gameObject.GetOrAddComponent<T>();
	}

	// back to the parent's origin, unrotated and unscaled
	public static void ResetPRS(this GameObject go)
	{
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
	}

	public static void RemoveCloneFromName(this GameObject go)
	{
		go.name = go.name.Replace("(Clone)", string.Empty);
	}

	public static bool IsRotationHaveNANs(this Quaternion q)
	{
		return float.IsNaN(q.x) || float.IsNaN(q.y) || float.IsNaN(q.z) || float.IsNaN(q.w);
	}

	public static void SetWidth(this RectTransform rect, float width)
	{
		rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
	}

	public static void SetHeight(this RectTransform rect, float height)
	{
		rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
	}

	public static float GetHeight(this RectTransform rect)
	{
		return rect.rect.height;
	}

	// moves the rect into the parent and stretches it over the parent
	public static void TieToParent(this RectTransform rect, RectTransform parent)
	{
		rect.SetParent(parent, false);
		rect.anchorMin = Vector2.zero;
		rect.anchorMax = Vector2.one;
		rect.offsetMin = Vector2.zero;
		rect.offsetMax = Vector2.zero;
	}

	private static RectTransform Viewport(ScrollRect scroll)
	{
		return scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
	}

	// the item's top and bottom below the top of the visible part of the content
	private static void VerticalSpan(ScrollRect scroll, RectTransform item, out float top, out float bottom)
	{
		Rect rect = item.rect;
		float itemTop = scroll.content.InverseTransformPoint(item.TransformPoint(new Vector3(0f, rect.yMax, 0f))).y;
		float contentTop = scroll.content.rect.yMax;
		top = contentTop - itemTop - scroll.content.anchoredPosition.y;
		bottom = top + rect.height;
	}

	public static bool IsScrollItemVerticalyVisible(this ScrollRect scroll, RectTransform item)
	{
		VerticalSpan(scroll, item, out float top, out float bottom);
		return top >= 0f && bottom <= Viewport(scroll).rect.height;
	}

	public static bool IsScrollItemFloatVerticalyVisible(this ScrollRect scroll, float topPos, float height, float offset)
	{
		float top = topPos - scroll.content.anchoredPosition.y;
		return top >= offset && top + height <= Viewport(scroll).rect.height - offset;
	}

	// scrolls the least that shows the whole item
	public static void SnapScrollTo(this ScrollRect scroll, RectTransform item)
	{
		VerticalSpan(scroll, item, out float top, out float bottom);
		float viewHeight = Viewport(scroll).rect.height;
		Vector2 position = scroll.content.anchoredPosition;
		if (top < 0f)
			position.y += top;
		else if (bottom > viewHeight)
			position.y += bottom - viewHeight;
		scroll.content.anchoredPosition = position;
	}

	// moves a step toward showing the item; needLerp turns false once it is there
	public static void SnapScrollToWithLerp(this ScrollRect scroll, float topPos, float height, ref bool needLerp, float offset, float speed, float threshold)
	{
		float viewHeight = Viewport(scroll).rect.height;
		Vector2 position = scroll.content.anchoredPosition;
		float target = position.y;
		if (topPos - position.y < offset)
			target = topPos - offset;
		else if (topPos + height - position.y > viewHeight - offset)
			target = topPos + height - viewHeight + offset;
		position.y = Mathf.Lerp(position.y, target, Mathf.Clamp01(speed * Time.unscaledDeltaTime));
		if (Mathf.Abs(position.y - target) < threshold)
		{
			position.y = target;
			needLerp = false;
		}
		scroll.content.anchoredPosition = position;
	}

	// the item's left and right after the left of the visible part of the content
	private static void HorizontalSpan(ScrollRect scroll, RectTransform item, out float left, out float right)
	{
		Rect rect = item.rect;
		float itemLeft = scroll.content.InverseTransformPoint(item.TransformPoint(new Vector3(rect.xMin, 0f, 0f))).x;
		left = itemLeft - scroll.content.rect.xMin + scroll.content.anchoredPosition.x;
		right = left + rect.width;
	}

	public static bool IsScrollItemHorizontallyVisible(this ScrollRect scroll, RectTransform item)
	{
		HorizontalSpan(scroll, item, out float left, out float right);
		return left >= 0f && right <= Viewport(scroll).rect.width;
	}

	// scrolls the least that shows the whole item with a margin
	public static void HorizontalSnapScrollTo(this ScrollRect scroll, RectTransform item, float margin)
	{
		HorizontalSpan(scroll, item, out float left, out float right);
		float viewWidth = Viewport(scroll).rect.width;
		Vector2 position = scroll.content.anchoredPosition;
		if (left < margin)
			position.x += margin - left;
		else if (right > viewWidth - margin)
			position.x -= right - (viewWidth - margin);
		scroll.content.anchoredPosition = position;
	}
}
