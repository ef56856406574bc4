using UnityEngine;

// The commit the build was made from, written into the asset by the build (shown in the credits).
public class GitInfoAsset : ScriptableObject
{
	private const int SHORT_LENGTH = 7;

	[SerializeField]
	private string m_sha = string.Empty;

	public string Sha
	{
		get { return m_sha ?? string.Empty; }
	}

	public string ShaShort
	{
		get { return Sha.Length > SHORT_LENGTH ? Sha.Substring(0, SHORT_LENGTH) : Sha; }
	}
}
