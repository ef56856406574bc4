using UnityEngine;

// The colours of the other players' cars on the minimap (each player of a room takes one of them).
public class MinimapIconSettings : ScriptableSingleton<MinimapIconSettings>
{
	public Color[] networkColors =
	{
		new Color(0.95f, 0.26f, 0.21f),
		new Color(0.13f, 0.59f, 0.95f),
		new Color(0.30f, 0.69f, 0.31f),
		new Color(1.00f, 0.76f, 0.03f),
		new Color(0.61f, 0.15f, 0.69f),
		new Color(1.00f, 0.34f, 0.13f),
		new Color(0.00f, 0.74f, 0.83f),
		new Color(0.91f, 0.12f, 0.39f),
	};
}
