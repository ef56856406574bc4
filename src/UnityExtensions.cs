using UnityEngine;

// Engine helpers: signed Euler angles, a search of a child by name at any depth, the pointer position.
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
	public static Transform FindChildDeph(Transform parent, string name)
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
}
