using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// A recording of a car's drive: its pose, velocity, steering, rpm and gear at each physics step, with the
// car and setup it was driven with. Recordings can be kept on disk (persistentDataPath/Ghosts) by a key.
[Serializable]
public class GhostData
{
	private const string FOLDER = "Ghosts";

	[Serializable]
	public struct Frame
	{
		public float time;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 velocity;
		public float steer;
		public float rpm;
		public int gear;
	}

	// records the car it is put on while recording is on
	public class Recorder : MonoBehaviour
	{
		private RaceCar m_car;
		private float m_startTime;

		public GhostData data { get; private set; }

		public bool isRecording { get; private set; }

		public void StartRecording(GhostData target)
		{
			m_car = GetComponent<RaceCar>();
			data = target ?? new GhostData();
			data.Clear();
			if (m_car != null)
			{
				data.carId = m_car.carId;
				data.profileId = m_car.profileMetaInfo != null ? m_car.profileMetaInfo.id : -1;
			}
			m_startTime = Time.time;
			isRecording = true;
		}

		public GhostData StopRecording()
		{
			isRecording = false;
			return data;
		}

		private void FixedUpdate()
		{
			if (isRecording && m_car != null && m_car.pelvaLix != null)
			{
				data.AddFrame(Time.time - m_startTime, m_car);
			}
		}
	}

	public int carId = -1;
	public int profileId = -1;
	public List<Frame> frames = new List<Frame>();

	public float length => frames.Count > 0 ? frames[frames.Count - 1].time : 0f;

	public bool isEmpty => frames.Count < 2;

	public void Clear()
	{
		frames.Clear();
	}

	public void AddFrame(float time, RaceCar car)
	{
		Transform transform = car.getTransform;
		frames.Add(new Frame
		{
			time = time,
			position = transform.position,
			rotation = transform.rotation,
			velocity = car.pelvaLix.velocity,
			steer = car.pelvaLix.GetSteer(),
			rpm = car.pelvaLix.rpm,
			gear = car.pelvaLix.gear
		});
	}

	// the car's state at a time of the recording, between the two frames round it
	public Frame Sample(float time)
	{
		if (frames.Count == 0)
		{
			return new Frame { rotation = Quaternion.identity };
		}
		if (time <= frames[0].time)
		{
			return frames[0];
		}
		if (time >= length)
		{
			return frames[frames.Count - 1];
		}
		int low = 0;
		int high = frames.Count - 1;
		while (high - low > 1)
		{
			int middle = (low + high) / 2;
			if (frames[middle].time <= time)
			{
				low = middle;
			}
			else
			{
				high = middle;
			}
		}
		Frame a = frames[low];
		Frame b = frames[high];
		float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f;
		return new Frame
		{
			time = time,
			position = Vector3.Lerp(a.position, b.position, t),
			rotation = Quaternion.Slerp(a.rotation, b.rotation, t),
			velocity = Vector3.Lerp(a.velocity, b.velocity, t),
			steer = Mathf.Lerp(a.steer, b.steer, t),
			rpm = Mathf.Lerp(a.rpm, b.rpm, t),
			gear = t < 0.5f ? a.gear : b.gear
		};
	}

	public GhostData Copy()
	{
		return new GhostData { carId = carId, profileId = profileId, frames = new List<Frame>(frames) };
	}

	private static string Folder => Path.Combine(Application.persistentDataPath, FOLDER);

	private static string PathOf(string key)
	{
		foreach (char c in Path.GetInvalidFileNameChars())
		{
			key = key.Replace(c, '_');
		}
		return Path.Combine(Folder, key + ".json");
	}

	public void Save(string key)
	{
		Directory.CreateDirectory(Folder);
		File.WriteAllText(PathOf(key), SimpleJSON.JSON.Serialize(this));
	}

	// the recording kept by the key (null: none)
	public static GhostData Load(string key)
	{
		string file = PathOf(key);
		if (!File.Exists(file))
		{
			return null;
		}
		try
		{
			return SimpleJSON.JSON.Parse<GhostData>(File.ReadAllText(file));
		}
		catch (Exception e)
		{
			GameLog.Print(AlertLevel.Warning, "Ghost", $"Ghost {key} is broken: {e.Message}", null);
			return null;
		}
	}

	public static void DeleteAllGhostData()
	{
		if (Directory.Exists(Folder))
		{
			Directory.Delete(Folder, true);
		}
		GameLog.Print(AlertLevel.Notify, "Ghost", "All ghosts deleted", null);
	}
}
