using System;
using System.Xml.Serialization;
using PelvaLix;
using UnityEngine;

// A car on the PelvaLix physics: the PelvaLix.Car component of the same object, and the car's description
// (the PelvaLix description plus the body and wheel geometry of the model).
public class BaseCar : MonoBehaviour
{
	// The description of a car as the setup files keep it (Resources/Profiles/<asset>, XML).
	[Serializable]
	[XmlRoot("Desc")]
	public class Desc
	{
		public CarDesc pelvaLixDesc = new CarDesc();

		// body geometry of the model (moved by body kit parts)
		public float baseY;
		public float frontBaseWidth = 1.5f;
		public float frontBaseZ = 1.3f;
		public float rearBaseWidth = 1.5f;
		public float rearBaseZ = -1.3f;

		// wheel alignment, degrees
		public float frontCamber;
		public float rearCamber;
		public float frontToe;
		public float rearToe;
		public float frontCaster;
		public float frontAckerman;

		public Desc Clone()
		{
			var copy = (Desc)MemberwiseClone();
			copy.pelvaLixDesc = pelvaLixDesc == null ? new CarDesc() : pelvaLixDesc.Clone();
			return copy;
		}
	}

	private static readonly WheelIndex[] s_allWheels =
	{
		WheelIndex.FrontLeft, WheelIndex.FrontRight, WheelIndex.RearLeft, WheelIndex.RearRight
	};

	private Car m_pelvaLix;
	private Desc m_desc = new Desc();

	public Car pelvaLix
	{
		get
		{
			if (m_pelvaLix == null)
			{
				m_pelvaLix = GetComponent<Car>();
				if (m_pelvaLix == null)
				{
					m_pelvaLix = gameObject.AddComponent<Car>();
				}
			}
			return m_pelvaLix;
		}
	}

	public Transform getTransform => transform;

	public Rigidbody getRigidbody => pelvaLix.getRigidbody;

	// the wheels the car stands on
	public virtual WheelIndex[] activeWheels => s_allWheels;

	// the car is gone, or has no physics
	public static bool IsNull(BaseCar car)
	{
		return car == null || (car.m_pelvaLix == null && car.GetComponent<Car>() == null);
	}

	public bool IsNull()
	{
		return IsNull(this);
	}

	// a copy of the car's description
	public Desc GetDesc()
	{
		Desc desc = m_desc.Clone();
		pelvaLix.GetCarDesc(ref desc.pelvaLixDesc);
		return desc;
	}

	// the car's description with another PelvaLix description (older setup files keep only that)
	public Desc GetDesc(CarDesc carDesc)
	{
		Desc desc = m_desc.Clone();
		desc.pelvaLixDesc = carDesc == null ? new CarDesc() : carDesc.Clone();
		return desc;
	}

	// takes a copy of the description; keepState leaves the car's motion and engine state as they are
	public virtual void SetDesc(Desc desc, bool keepState = false)
	{
		if (desc == null)
		{
			return;
		}
		m_desc = desc.Clone();
		pelvaLix.SetCarDesc(m_desc.pelvaLixDesc, keepState);
	}
}
