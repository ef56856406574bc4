// Stand-in for the FMOD Studio runtime (FMOD.Studio) internals: the objects that the Studio handles refer to; no audio.
using global::System.Collections.Generic;
using global::System.Text;

namespace FMOD.Studio
{
    // Parameters known to one event description (or to the system, for global ones): a name <-> ID table.
    // Any name is accepted: a parameter is declared the first time it is asked for or set.
    internal sealed class ParameterTable
    {
        private readonly StudioState m_system;
        private readonly Dictionary<string, PARAMETER_DESCRIPTION> m_byName = new Dictionary<string, PARAMETER_DESCRIPTION>(global::System.StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<ulong, string> m_nameById = new Dictionary<ulong, string>();
        private readonly bool m_global;

        public ParameterTable(StudioState system, bool global)
        {
            m_system = system;
            m_global = global;
        }

        public int count => m_byName.Count;

        public IEnumerable<PARAMETER_DESCRIPTION> all => m_byName.Values;

        public static ulong Key(PARAMETER_ID id)
        {
            return ((ulong)id.data1 << 32) | id.data2;
        }

        public PARAMETER_DESCRIPTION GetOrCreate(string name)
        {
            if (m_byName.TryGetValue(name, out PARAMETER_DESCRIPTION description))
            {
                return description;
            }
            description = new PARAMETER_DESCRIPTION
            {
                name = name,
                id = m_system.NextParameterId(),
                minimum = float.MinValue,
                maximum = float.MaxValue,
                defaultvalue = 0f,
                type = PARAMETER_TYPE.GAME_CONTROLLED,
                flags = m_global ? PARAMETER_FLAGS.GLOBAL : 0
            };
            m_byName.Add(name, description);
            m_nameById.Add(Key(description.id), name);
            return description;
        }

        public bool TryGet(string name, out PARAMETER_DESCRIPTION description)
        {
            return m_byName.TryGetValue(name, out description);
        }

        public bool TryGetName(PARAMETER_ID id, out string name)
        {
            return m_nameById.TryGetValue(Key(id), out name);
        }
    }

    internal sealed class EventDescriptionState
    {
        public readonly StudioState system;
        public readonly string path;
        public readonly global::System.Guid id;
        public readonly ParameterTable parameters;
        public readonly List<EventInstanceState> instances = new List<EventInstanceState>();
        public int lengthMs;

        public EventDescriptionState(StudioState system, string path, global::System.Guid id)
        {
            this.system = system;
            this.path = path;
            this.id = id;
            parameters = new ParameterTable(system, false);
        }
    }

    internal sealed class EventInstanceState
    {
        public readonly EventDescriptionState description;
        public readonly Dictionary<string, float> values = new Dictionary<string, float>(global::System.StringComparer.OrdinalIgnoreCase);
        public PLAYBACK_STATE playbackState = PLAYBACK_STATE.STOPPED;
        public bool released;
        public bool paused;
        public float volume = 1f;
        public float pitch = 1f;
        public ATTRIBUTES_3D attributes;

        public EventInstanceState(EventDescriptionState description)
        {
            this.description = description;
            attributes.forward.z = 1f;
            attributes.up.y = 1f;
        }

        public float GetValue(string name)
        {
            if (values.TryGetValue(name, out float value))
            {
                return value;
            }
            description.parameters.TryGet(name, out PARAMETER_DESCRIPTION parameter);
            return parameter.defaultvalue;
        }
    }

    internal sealed class BusState
    {
        public readonly string path;
        public readonly global::System.Guid id;
        public readonly BusState parent;
        public readonly ChannelGroupState channelGroup = new ChannelGroupState();
        public float volume = 1f;
        public bool paused;
        public bool mute;

        public BusState(string path, global::System.Guid id, BusState parent)
        {
            this.path = path;
            this.id = id;
            this.parent = parent;
        }

        // Own volume times the volumes of the buses it is routed into; zero while any of them is muted.
        public float finalVolume
        {
            get
            {
                float result = 1f;
                for (BusState bus = this; bus != null; bus = bus.parent)
                {
                    if (bus.mute)
                    {
                        return 0f;
                    }
                    result *= bus.volume;
                }
                return result;
            }
        }

        public bool mutedInChain
        {
            get
            {
                for (BusState bus = this; bus != null; bus = bus.parent)
                {
                    if (bus.mute)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    internal sealed class VcaState
    {
        public readonly string path;
        public readonly global::System.Guid id;
        public float volume = 1f;

        public VcaState(string path, global::System.Guid id)
        {
            this.path = path;
            this.id = id;
        }
    }

    // The whole Studio system: every path names a valid event, bus or VCA, created when first asked for.
    internal sealed class StudioState
    {
        public const string EVENT_PREFIX = "event:/";
        public const string SNAPSHOT_PREFIX = "snapshot:/";
        public const string BUS_PREFIX = "bus:/";
        public const string VCA_PREFIX = "vca:/";
        public const string BANK_PREFIX = "bank:/";
        public const string MASTER_BUS = "bus:/";
        public const int MAX_LOGGED_STARTS = 1024;

        private readonly Dictionary<string, EventDescriptionState> m_events = new Dictionary<string, EventDescriptionState>(global::System.StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, BusState> m_buses = new Dictionary<string, BusState>(global::System.StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<global::System.Guid, string> m_pathsById = new Dictionary<global::System.Guid, string>();
        // the game's banks route the car and surface events into the FX bus
        private readonly Dictionary<string, string> m_routes = new Dictionary<string, string>(global::System.StringComparer.OrdinalIgnoreCase)
        {
            { "event:/GameEvents/", "bus:/FX" },
            { "event:/Surfaces/", "bus:/FX" },
        };
        private HashSet<string> m_knownEvents;
        private uint m_nextParameterId;

        public readonly ParameterTable globalParameters;
        public readonly Dictionary<string, float> globalValues = new Dictionary<string, float>(global::System.StringComparer.OrdinalIgnoreCase);
        public readonly List<FMODUnity.StartedEvent> startedEvents = new List<FMODUnity.StartedEvent>();
        public int startedEventCount;

        public StudioState()
        {
            globalParameters = new ParameterTable(this, true);
        }

        public PARAMETER_ID NextParameterId()
        {
            m_nextParameterId++;
            return new PARAMETER_ID { data1 = m_nextParameterId, data2 = 0x464D4F44u };
        }

        public static global::System.Guid IdOf(string path)
        {
            byte[] hash = global::System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(path.ToLowerInvariant()));
            return new global::System.Guid(hash);
        }

        private static bool HasName(string path, string prefix)
        {
            return path.StartsWith(prefix, global::System.StringComparison.Ordinal) && path.Length > prefix.Length;
        }

        public bool IsValidPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (HasName(path, EVENT_PREFIX))
            {
                return m_knownEvents == null || m_knownEvents.Contains(path);
            }
            return path.StartsWith(BUS_PREFIX, global::System.StringComparison.Ordinal)
                || HasName(path, SNAPSHOT_PREFIX) || HasName(path, VCA_PREFIX) || HasName(path, BANK_PREFIX);
        }

        public bool IsEventPath(string path)
        {
            return path != null && (HasName(path, EVENT_PREFIX) || HasName(path, SNAPSHOT_PREFIX)) && IsValidPath(path);
        }

        public bool LookupId(string path, out global::System.Guid id)
        {
            if (!IsValidPath(path))
            {
                id = global::System.Guid.Empty;
                return false;
            }
            if (path.StartsWith(BUS_PREFIX, global::System.StringComparison.Ordinal))
            {
                path = NormalizeBusPath(path);
            }
            id = IdOf(path);
            m_pathsById[id] = path;
            return true;
        }

        public bool LookupPath(global::System.Guid id, out string path)
        {
            return m_pathsById.TryGetValue(id, out path) && IsValidPath(path);
        }

        public EventDescriptionState GetEvent(string path)
        {
            if (!IsEventPath(path))
            {
                return null;
            }
            if (!m_events.TryGetValue(path, out EventDescriptionState description))
            {
                LookupId(path, out global::System.Guid id);
                description = new EventDescriptionState(this, path, id);
                m_events.Add(path, description);
            }
            return description;
        }

        public static string NormalizeBusPath(string path)
        {
            string trimmed = path.TrimEnd('/');
            return trimmed.Length < BUS_PREFIX.Length ? MASTER_BUS : trimmed;
        }

        public BusState GetBus(string path)
        {
            if (path == null || !path.StartsWith(BUS_PREFIX, global::System.StringComparison.Ordinal))
            {
                return null;
            }
            path = NormalizeBusPath(path);
            if (m_buses.TryGetValue(path, out BusState bus))
            {
                return bus;
            }
            BusState parent = null;
            if (path != MASTER_BUS)
            {
                int slash = path.LastIndexOf('/');
                parent = GetBus(slash < BUS_PREFIX.Length ? MASTER_BUS : path.Substring(0, slash));
            }
            LookupId(path, out global::System.Guid id);
            bus = new BusState(path, id, parent);
            m_buses.Add(path, bus);
            return bus;
        }

        public void RestrictEvents(IEnumerable<string> eventPaths)
        {
            m_knownEvents = eventPaths == null ? null : new HashSet<string>(eventPaths, global::System.StringComparer.OrdinalIgnoreCase);
        }

        // The bus an event plays through: the longest explicit route whose prefix matches the path; otherwise
        // the deepest existing bus named like one of the event's folders (event:/UI/Click -> bus:/UI); otherwise master.
        public BusState BusOf(string eventPath)
        {
            string best = null;
            foreach (KeyValuePair<string, string> route in m_routes)
            {
                if (eventPath.StartsWith(route.Key, global::System.StringComparison.OrdinalIgnoreCase)
                    && (best == null || route.Key.Length > best.Length))
                {
                    best = route.Key;
                }
            }
            if (best != null)
            {
                return GetBus(m_routes[best]);
            }
            int colon = eventPath.IndexOf(":/", global::System.StringComparison.Ordinal);
            string folder = colon < 0 ? "" : eventPath.Substring(colon + 2);
            int slash = folder.LastIndexOf('/');
            while (slash > 0)
            {
                folder = folder.Substring(0, slash);
                if (m_buses.TryGetValue(BUS_PREFIX + folder, out BusState bus))
                {
                    return bus;
                }
                slash = folder.LastIndexOf('/');
            }
            return GetBus(MASTER_BUS);
        }

        public void RecordStart(EventInstanceState instance)
        {
            startedEventCount++;
            if (startedEvents.Count >= MAX_LOGGED_STARTS)
            {
                startedEvents.RemoveAt(0);
            }
            startedEvents.Add(new FMODUnity.StartedEvent(instance, BusOf(instance.description.path)));
        }
    }
}
