/*
 * Maps a squared camera distance to a nickname's scale and alpha through rows of (distance, scale,
 * alpha) ordered by increasing distance. GetIndex finds the row whose squared distance bounds the
 * input from above. The getters then interpolate linearly, in squared-distance space, between that
 * row and the previous one.
 */
using UnityEngine;

[CreateAssetMenu(menuName = ("Other/NickNameDistanceConfig"), fileName = ("NickNameDistanceConfig"))]
public class NickNameDistanceConfig : ScriptableObject
{
	[SerializeField]
	private Vector3[] m_nicknameDistance = new Vector3[]
	{
		new Vector3(10f, 1.0f, 1.0f),
		new Vector3(20f, 0.9f, 1.0f),
		new Vector3(30f, 0.8f, 1.0f),
		new Vector3(40f, 0.7f, 1.0f),
		new Vector3(50f, 0.6f, 1.0f),
		new Vector3(60f, 0.5f, 1.0f),
		new Vector3(70f, 0.4f, 0.8f),
		new Vector3(80f, 0.3f, 0.4f),
		new Vector3(90f, 0.2f, 0.0f),
	};

	public float GetAlphaFromDistance(float sqrDistance)
	{
		float verticalValue = m_nicknameDistance[0].z;
		int index = GetIndex(sqrDistance);

		if (index > 0)
		{
			verticalValue = Mathf.Lerp(m_nicknameDistance[index - 1].z, m_nicknameDistance[index].z, GetValueFromDistance(sqrDistance));
		}

		return verticalValue;
	}

	public float GetScaleFromDistance(float sqrDistance)
	{
		float verticalValue = m_nicknameDistance[0].y;
		int index = GetIndex(sqrDistance);

		if (index > 0)
		{
			verticalValue = Mathf.Lerp(m_nicknameDistance[index - 1].y, m_nicknameDistance[index].y, GetValueFromDistance(sqrDistance));
		}

		return verticalValue;
	}

	/// <summary>
	/// Returns 0 at or below the first row's distance and the last index beyond the last row. For
	/// example, 25 m squared is 625, which falls in (400, 900] and gives index 2.
	/// </summary>
	private int GetIndex(float sqrDistance)
	{
		int index = 0;
		int lenghtIndex = m_nicknameDistance.Length - 1;
		for (int i = 1; i <= lenghtIndex; i++)
		{
			if (sqrDistance <= Mathf.Pow(m_nicknameDistance[i].x, 2.0f) && sqrDistance > Mathf.Pow(m_nicknameDistance[i - 1].x, 2.0f))
			{
				index = i;
			}
		}

		if (index == 0 && sqrDistance > Mathf.Pow(m_nicknameDistance[lenghtIndex].x, 2.0f))
		{
			index = lenghtIndex;
		}

		return index;
	}

	/// <summary>
	/// Gives the fraction of the way through the segment in squared units. For example, 625 between
	/// 400 and 900 gives 0.45, so the scale lerps from 0.9 to 0.8 and yields 0.855. Beyond the last
	/// row the fraction exceeds 1, and Mathf.Lerp clamps it.
	/// </summary>
	private float GetValueFromDistance(float sqrDistance)
	{
		int index = GetIndex(sqrDistance);

		float distZero = Mathf.Pow(m_nicknameDistance[index - 1].x, 2.0f);
		float distEnd = Mathf.Pow(m_nicknameDistance[index].x, 2.0f);

		if (distEnd == 0)
		{
			Debug.LogError("Wrong distance in NickNameDistanceConfig table");
			return 0f;
		}

		distEnd -= distZero;
		sqrDistance -= distZero;

		return sqrDistance / distEnd;
	}
}
