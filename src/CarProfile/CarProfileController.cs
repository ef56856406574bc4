/*
 * Groups one or more changers under a name, with enabled and percent flags. Its sort order,
 * separated flag and controller type are all read from the first changer's resolved parameter
 * metadata. Copy makes a deep copy, cloning each changer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using System.ComponentModel;
using DB.Meta.CarProfile;

namespace CarProfile
{
	[Serializable]
	public class CarProfileController
	{
		[SerializeField]
		private bool m_enabled = true;

		[SerializeField]
		private string m_name;

		[SerializeField]
		private bool m_isPercent;

		[SerializeField]
		private List<CarProfileChanger> m_changers;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool enabled
		{
			get => m_enabled;
			set => m_enabled = value;
		}

		[XmlAttribute]
		public string name
		{
			get => m_name;
			set => m_name = value;
		}

		public int sort
		{
			get
			{
				if (changers == null) return 0;
				// Only a null list is guarded. The value is taken from the first changer alone,
				// even when the controller is a group.
				return changers[0].parameter.sort;
			}
		}

		public bool separated
		{
			get
			{
				if (changers == null) return false;
				return changers[0].parameter.separated;
			}
		}

		public CarProfileControllerType type
		{
			get
			{
				if (changers == null) return CarProfileControllerType.None;
				return changers[0].parameter.controllerType;
			}
		}

		public List<CarProfileChanger> changers
		{
			get => m_changers;
			set => m_changers = value;
		}

		[XmlAttribute]
		[DefaultValue(false)]
		public bool isPercent
		{
			get => m_isPercent;
			set => m_isPercent = value;
		}

		/// <summary>
		/// A controller counts as a group only when it holds two or more changers.
		/// </summary>
		public bool isGroup => changers != null && changers.Count > 1;

		public CarProfileController Copy()
		{
			CarProfileController copy = new CarProfileController();

			copy.m_name = m_name;
			copy.m_enabled = m_enabled;
			copy.m_isPercent = m_isPercent;

			// A null changer list in the source becomes an empty list in the copy.
			copy.m_changers = new List<CarProfileChanger>(m_changers?.Count ?? 0);
			if (m_changers != null)
			{
				foreach (var changer in m_changers)
					copy.m_changers.Add(changer.Copy());
			}

			return copy;
		}
	}
}
