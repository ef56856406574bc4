// Stand-in for the FMOD Studio API (FMOD.Studio): event instances and buses keep their parameters and play state; no audio.
namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    public enum PARAMETER_TYPE
    {
        GAME_CONTROLLED,
        AUTOMATIC_DISTANCE,
        AUTOMATIC_EVENT_CONE_ANGLE,
        AUTOMATIC_EVENT_ORIENTATION,
        AUTOMATIC_DIRECTION,
        AUTOMATIC_ELEVATION,
        AUTOMATIC_LISTENER_ORIENTATION,
        AUTOMATIC_SPEED,
        AUTOMATIC_SPEED_ABSOLUTE,
        AUTOMATIC_DISTANCE_NORMALIZED
    }

    [global::System.Flags]
    public enum PARAMETER_FLAGS : uint
    {
        READONLY = 0x00000001,
        AUTOMATIC = 0x00000002,
        GLOBAL = 0x00000004,
        DISCRETE = 0x00000008,
        LABELED = 0x00000010
    }

    public struct PARAMETER_ID
    {
        public uint data1;
        public uint data2;
    }

    public struct PARAMETER_DESCRIPTION
    {
        public string name;
        public PARAMETER_ID id;
        public float minimum;
        public float maximum;
        public float defaultvalue;
        public PARAMETER_TYPE type;
        public PARAMETER_FLAGS flags;
    }

    // The Studio system handle. Every "event:/..." path names an event, every "bus:/..." a bus and every
    // "vca:/..." a VCA; each is created the first time it is looked up.
    public struct System
    {
        internal StudioState m_state;

        internal System(StudioState state)
        {
            m_state = state;
        }

        public bool isValid()
        {
            return m_state != null;
        }

        public bool hasHandle()
        {
            return m_state != null;
        }

        public void clearHandle()
        {
            m_state = null;
        }

        public RESULT update()
        {
            return m_state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT lookupID(string path, out global::System.Guid id)
        {
            id = global::System.Guid.Empty;
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (path == null)
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            return m_state.LookupId(path, out id) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT getEvent(string path, out EventDescription _event)
        {
            _event = default(EventDescription);
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            EventDescriptionState description = m_state.GetEvent(path);
            if (description == null)
            {
                return RESULT.ERR_EVENT_NOTFOUND;
            }
            _event = new EventDescription(description);
            return RESULT.OK;
        }

        public RESULT getEventByID(global::System.Guid id, out EventDescription _event)
        {
            _event = default(EventDescription);
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (!m_state.LookupPath(id, out string path))
            {
                return RESULT.ERR_EVENT_NOTFOUND;
            }
            return getEvent(path, out _event);
        }

        public RESULT getBus(string path, out Bus bus)
        {
            bus = default(Bus);
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            BusState state = m_state.GetBus(path);
            if (state == null)
            {
                return RESULT.ERR_EVENT_NOTFOUND;
            }
            bus = new Bus(state);
            return RESULT.OK;
        }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default(PARAMETER_DESCRIPTION);
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (string.IsNullOrEmpty(name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            parameter = m_state.globalParameters.GetOrCreate(name);
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (string.IsNullOrEmpty(name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                return RESULT.ERR_INVALID_FLOAT;
            }
            m_state.globalParameters.GetOrCreate(name);
            m_state.globalValues[name] = value;
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (!m_state.globalParameters.TryGetName(id, out string name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            return setParameterByName(name, value, ignoreseekspeed);
        }

        public RESULT getParameterByName(string name, out float value)
        {
            return getParameterByName(name, out value, out float _);
        }

        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            value = finalvalue = 0f;
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (name == null || !m_state.globalParameters.TryGet(name, out PARAMETER_DESCRIPTION parameter))
            {
                return RESULT.ERR_EVENT_NOTFOUND;
            }
            if (!m_state.globalValues.TryGetValue(name, out value))
            {
                value = parameter.defaultvalue;
            }
            finalvalue = value;
            return RESULT.OK;
        }

        public RESULT getParameterByID(PARAMETER_ID id, out float value)
        {
            return getParameterByID(id, out value, out float _);
        }

        public RESULT getParameterByID(PARAMETER_ID id, out float value, out float finalvalue)
        {
            value = finalvalue = 0f;
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (!m_state.globalParameters.TryGetName(id, out string name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            return getParameterByName(name, out value, out finalvalue);
        }
    }

    // One event of the Studio project. All instances of a path share it, and with it the parameter table.
    public struct EventDescription
    {
        internal EventDescriptionState m_state;

        internal EventDescription(EventDescriptionState state)
        {
            m_state = state;
        }

        public bool isValid()
        {
            return m_state != null;
        }

        public bool hasHandle()
        {
            return m_state != null;
        }

        public void clearHandle()
        {
            m_state = null;
        }

        // Length of the timeline in milliseconds: the stand-in has no timelines, so 0 (like an event that only loops).
        public RESULT getLength(out int length)
        {
            length = m_state == null ? 0 : m_state.lengthMs;
            return m_state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        // Any name is a parameter of the event: it is declared (and gets its ID) the first time it is asked for.
        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default(PARAMETER_DESCRIPTION);
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (string.IsNullOrEmpty(name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            parameter = m_state.parameters.GetOrCreate(name);
            return RESULT.OK;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = default(EventInstance);
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            EventInstanceState state = new EventInstanceState(m_state);
            m_state.instances.Add(state);
            instance = new EventInstance(state);
            return RESULT.OK;
        }
    }

    // A handle to a playing (or ready) event: copies of the handle share the same instance.
    public struct EventInstance
    {
        internal EventInstanceState m_state;

        internal EventInstance(EventInstanceState state)
        {
            m_state = state;
        }

        private bool valid => m_state != null && !m_state.released;

        public bool isValid()
        {
            return valid;
        }

        public bool hasHandle()
        {
            return m_state != null;
        }

        public void clearHandle()
        {
            m_state = null;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = valid ? new EventDescription(m_state.description) : default(EventDescription);
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        // Starts the event, or restarts it when it is already playing; every start is logged (RuntimeManager.startedEvents).
        public RESULT start()
        {
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.playbackState = PLAYBACK_STATE.PLAYING;
            m_state.description.system.RecordStart(m_state);
            return RESULT.OK;
        }

        // No fade-outs are modelled: either mode stops the event at once.
        public RESULT stop(STOP_MODE mode)
        {
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.playbackState = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = valid ? m_state.playbackState : PLAYBACK_STATE.STOPPED;
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        // Destroys the instance: the handle (and all its copies) become invalid.
        public RESULT release()
        {
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.released = true;
            m_state.description.instances.Remove(m_state);
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = valid && m_state.paused;
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (float.IsNaN(volume) || float.IsInfinity(volume))
            {
                return RESULT.ERR_INVALID_FLOAT;
            }
            m_state.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            return getVolume(out volume, out float _);
        }

        // finalvolume: the instance volume times the final volume of the bus the event plays through (0 while muted).
        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = 0f;
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            volume = m_state.volume;
            finalvolume = volume * m_state.description.system.BusOf(m_state.description.path).finalVolume;
            return RESULT.OK;
        }

        public RESULT setPitch(float pitch)
        {
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (float.IsNaN(pitch) || float.IsInfinity(pitch))
            {
                return RESULT.ERR_INVALID_FLOAT;
            }
            m_state.pitch = pitch;
            return RESULT.OK;
        }

        public RESULT getPitch(out float pitch)
        {
            return getPitch(out pitch, out float _);
        }

        public RESULT getPitch(out float pitch, out float finalpitch)
        {
            pitch = finalpitch = valid ? m_state.pitch : 0f;
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.attributes = attributes;
            return RESULT.OK;
        }

        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            attributes = valid ? m_state.attributes : default(ATTRIBUTES_3D);
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (string.IsNullOrEmpty(name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                return RESULT.ERR_INVALID_FLOAT;
            }
            m_state.description.parameters.GetOrCreate(name);
            m_state.values[name] = value;
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (!m_state.description.parameters.TryGetName(id, out string name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            return setParameterByName(name, value, ignoreseekspeed);
        }

        public RESULT getParameterByName(string name, out float value)
        {
            return getParameterByName(name, out value, out float _);
        }

        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            value = finalvalue = 0f;
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (name == null || !m_state.description.parameters.TryGet(name, out PARAMETER_DESCRIPTION _))
            {
                return RESULT.ERR_EVENT_NOTFOUND;
            }
            value = finalvalue = m_state.GetValue(name);
            return RESULT.OK;
        }

        public RESULT getParameterByID(PARAMETER_ID id, out float value)
        {
            return getParameterByID(id, out value, out float _);
        }

        public RESULT getParameterByID(PARAMETER_ID id, out float value, out float finalvalue)
        {
            value = finalvalue = 0f;
            if (!valid)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (!m_state.description.parameters.TryGetName(id, out string name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            value = finalvalue = m_state.GetValue(name);
            return RESULT.OK;
        }

        public override string ToString()
        {
            if (m_state == null)
            {
                return "EventInstance(null)";
            }
            return "EventInstance(" + m_state.description.path + (m_state.released ? ", released)" : ")");
        }
    }

    // A mixer bus: keeps volume, pause and mute. A bus is routed into its parent path (bus:/FX/Ambience -> bus:/FX -> bus:/).
    public struct Bus
    {
        internal BusState m_state;

        internal Bus(BusState state)
        {
            m_state = state;
        }

        public bool isValid()
        {
            return m_state != null;
        }

        public bool hasHandle()
        {
            return m_state != null;
        }

        public void clearHandle()
        {
            m_state = null;
        }

        public RESULT setVolume(float volume)
        {
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (float.IsNaN(volume) || float.IsInfinity(volume))
            {
                return RESULT.ERR_INVALID_FLOAT;
            }
            m_state.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            return getVolume(out volume, out float _);
        }

        // finalvolume: own volume times the parent buses' volumes, 0 while this bus or a parent is muted.
        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = m_state == null ? 0f : m_state.volume;
            finalvolume = m_state == null ? 0f : m_state.finalVolume;
            return m_state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = m_state != null && m_state.paused;
            return m_state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.mute = mute;
            return RESULT.OK;
        }

        public RESULT getChannelGroup(out ChannelGroup group)
        {
            group = default(ChannelGroup);
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            group.m_state = m_state.channelGroup;
            return RESULT.OK;
        }
    }

    // A VCA: keeps its volume.
    public struct VCA
    {
        internal VcaState m_state;

        internal VCA(VcaState state)
        {
            m_state = state;
        }

        public bool isValid()
        {
            return m_state != null;
        }

        public bool hasHandle()
        {
            return m_state != null;
        }

        public void clearHandle()
        {
            m_state = null;
        }

        public RESULT setVolume(float volume)
        {
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (float.IsNaN(volume) || float.IsInfinity(volume))
            {
                return RESULT.ERR_INVALID_FLOAT;
            }
            m_state.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            return getVolume(out volume, out float _);
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = m_state == null ? 0f : m_state.volume;
            return m_state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
