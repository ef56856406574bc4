using System;
using System.Collections.Generic;
using TrackLayout;
using TrackLayout.Data;
using UnityEngine;

// The configurations of the race scene's track: the default one of the race, the custom ones a mode switches
// to (the XDS runs) and the network ones that room competitions start from. One is active at a time: it is
// built on first use under a node named after it, and the scene's checkpoint manager follows its gates.
public class ConfigurationManager : MonoBehaviour
{
	public const string DEFAULT_CONFIG = "default";
	public const string DEFAULT_NETWORK_CONFIG = "defaultnetwork";

	public static ConfigurationManager instance { get; private set; }

	private readonly Dictionary<string, TrackLayoutData> m_configs = new Dictionary<string, TrackLayoutData>(StringComparer.OrdinalIgnoreCase);
	private readonly List<string> m_networkNodes = new List<string>();
	private readonly Dictionary<string, LegacyTrackContainer> m_built = new Dictionary<string, LegacyTrackContainer>(StringComparer.OrdinalIgnoreCase);
	private LegacyTrackContainer m_active;

	public event Action<string> onConfigurationActivated;

	public string activeConfigName { get; private set; }

	public LegacyTrackContainer activeContainer => m_active;

	// the node of the network configuration activated last
	public GameObject lastNetworkPoint { get; private set; }

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	// the track's configurations: the race's layout as the default, and the custom and network ones of the
	// track in TrackMetaDB
	public void Setup(string scene, TrackLayoutData raceLayout)
	{
		m_configs.Clear();
		m_networkNodes.Clear();
		if (raceLayout != null)
		{
			m_configs[DEFAULT_CONFIG] = raceLayout;
		}
		TrackMetaDB.TrackEntry track = TrackMetaDB.GetTrack(scene);
		if (track == null)
		{
			return;
		}
		foreach (TrackMetaDB.NamedLayout custom in track.customConfigs)
		{
			AddConfig(custom.name, TrackMetaDB.GetLayout(custom.layout), false);
		}
		foreach (TrackMetaDB.NamedLayout network in track.networkConfigs)
		{
			AddConfig(network.name, TrackMetaDB.GetLayout(network.layout), true);
		}
	}

	// configurations brought by a map mod; those of the network mode are network nodes ("default" is the
	// default of the map)
	public void InitializeCustomConfigs(RaceMode mode, List<TrackLayoutData> configs)
	{
		if (configs == null)
		{
			return;
		}
		foreach (TrackLayoutData config in configs)
		{
			if (config == null)
			{
				continue;
			}
			string name = config.name.ToLowerInvariant();
			bool network = mode == RaceMode.NetworkFreeride && name != DEFAULT_CONFIG;
			AddConfig(name, config, network);
		}
	}

	public List<string> GetAllNetworkNodes()
	{
		return new List<string>(m_networkNodes);
	}

	// switches to a custom configuration (the default stays when the track has no such one)
	public void InstantiateCustomConfiguration(string name)
	{
		if (!Activate(name))
		{
			GameLog.Print(AlertLevel.Warning, "Track", $"ConfigurationManager: no configuration {name}, keeping {activeConfigName}", null);
			if (m_active == null)
			{
				Activate(DEFAULT_CONFIG);
			}
		}
	}

	public T GetAndActivateData<T>(string name) where T : Component
	{
		return Activate(name) ? GetDataByType<T>() : null;
	}

	// a network node: activated, and kept as the last network point; isLeader: the car leads (a follower of a
	// tandem starts from the same node, behind the leader)
	public T GetAndActivateNetworkData<T>(string name, bool isLeader = true) where T : Component
	{
		if (!m_networkNodes.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) || !Activate(name))
		{
			return null;
		}
		lastNetworkPoint = m_active.root.parent.gameObject;
		return GetDataByType<T>();
	}

	public T GetDataByType<T>() where T : Component
	{
		return m_active != null ? m_active.root.GetComponent<T>() : null;
	}

	public bool Activate(string name)
	{
		if (string.IsNullOrEmpty(name) || !m_configs.TryGetValue(name, out TrackLayoutData data) || data == null)
		{
			return false;
		}
		if (m_active != null && string.Equals(activeConfigName, name, StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}
		if (!m_built.TryGetValue(name, out LegacyTrackContainer container) || container.root == null)
		{
			container = TrackLayoutController.instance.Build(data, transform, name);
			m_built[name] = container;
		}
		if (m_active != null && m_active.root != null)
		{
			m_active.root.gameObject.SetActive(false);
		}
		m_active = container;
		activeConfigName = name;
		container.root.gameObject.SetActive(true);
		if (name.Equals(DEFAULT_CONFIG, StringComparison.OrdinalIgnoreCase) || name.Equals(DEFAULT_NETWORK_CONFIG, StringComparison.OrdinalIgnoreCase))
		{
			lastNetworkPoint = null;
		}

		TrackLayoutController.instance.SetActiveLayout(data, container);
		CheckpointManager checkpointManager = GetComponent<CheckpointManager>();
		if (checkpointManager != null)
		{
			checkpointManager.Init(container.root.GetComponent<CheckpointsData>());
		}
		RestoreManager restore = RestoreManager.instance;
		if (restore != null)
		{
			AssetCore.Map map = container.root.GetComponentInChildren<AssetCore.Map>(true);
			if (map != null)
			{
				restore.Initialize(map);
			}
		}
		onConfigurationActivated?.Invoke(name);
		return true;
	}

	private void AddConfig(string name, TrackLayoutData data, bool network)
	{
		if (string.IsNullOrEmpty(name) || data == null)
		{
			return;
		}
		m_configs[name] = data;
		if (network && !m_networkNodes.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
		{
			m_networkNodes.Add(name);
		}
	}
}
