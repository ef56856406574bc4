namespace Binding
{
	public enum NavigateDirection
	{
		Left,
		Right,
		Up,
		Down
	}
}
