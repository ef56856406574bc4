// Stand-in for the FMOD for Unity integration (FMODUnity): one Studio system, events by path, buses, a log of started events; no audio.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    // Marks a string field that holds an event path ("event:/...").
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    public class EventNotFoundException : Exception
    {
        public Guid Guid;
        public string Path;

        public EventNotFoundException(string path)
            : base("[FMOD] Event not found: " + path)
        {
            Path = path;
        }

        public EventNotFoundException(Guid guid)
            : base("[FMOD] Event not found: " + guid.ToString("B"))
        {
            Guid = guid;
        }
    }

    public class BusNotFoundException : Exception
    {
        public string busPath;

        public BusNotFoundException(string path)
            : base("[FMOD] Bus not found: " + path)
        {
            busPath = path;
        }
    }

    public class VCANotFoundException : Exception
    {
        public string path;

        public VCANotFoundException(string path)
            : base("[FMOD] VCA not found: " + path)
        {
            this.path = path;
        }
    }

    // Stand-in record of one EventInstance.start(): what was started, where, through which bus and how loud.
    // volume and pitch are read live from the instance (the game sets them just after start); busVolume is the
    // final volume of the event's bus when it started (0 if muted).
    public sealed class StartedEvent
    {
        private readonly EventInstanceState m_instance;

        internal StartedEvent(EventInstanceState instance, BusState bus)
        {
            m_instance = instance;
            path = instance.description.path;
            busPath = bus.path;
            busVolume = bus.finalVolume;
            busMuted = bus.mutedInChain;
            time = Time.time;
            frame = Time.frameCount;
            VECTOR p = instance.attributes.position;
            position = new Vector3(p.x, p.y, p.z);
        }

        public string path { get; }

        public string busPath { get; }

        public float busVolume { get; }

        public bool busMuted { get; }

        public float time { get; }

        public int frame { get; }

        public Vector3 position { get; }

        public float volume => m_instance.volume;

        public float pitch => m_instance.pitch;

        public float finalVolume => m_instance.volume * busVolume;

        public EventInstance instance => new EventInstance(m_instance);

        public override string ToString()
        {
            return $"{path} (bus {busPath}, volume {volume} x {busVolume}, frame {frame})";
        }
    }

    // The runtime: one Studio system for the whole game. Any "event:/..." path is an event (unless a stand-in
    // restriction says otherwise), any "bus:/..." path a bus; loading banks completes at once.
    public static class RuntimeManager
    {
        private static StudioState s_state;

        private static StudioState state
        {
            get
            {
                if (s_state == null)
                {
                    s_state = new StudioState();
                }
                return s_state;
            }
        }

        public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System(state);

        public static bool IsMuted { get; private set; }

        public static void MuteAllEvents(bool muted)
        {
            IsMuted = muted;
            GetBus(StudioState.MASTER_BUS).setMute(muted);
        }

        public static Guid PathToGUID(string path)
        {
            if (path != null && path.StartsWith("{", StringComparison.Ordinal))
            {
                if (Guid.TryParse(path, out Guid parsed))
                {
                    return parsed;
                }
                throw new EventNotFoundException(path);
            }
            if (StudioSystem.lookupID(path, out Guid guid) != RESULT.OK)
            {
                throw new EventNotFoundException(path ?? "");
            }
            return guid;
        }

        public static EventDescription GetEventDescription(string path)
        {
            return GetEventDescription(PathToGUID(path));
        }

        public static EventDescription GetEventDescription(Guid guid)
        {
            if (StudioSystem.getEventByID(guid, out EventDescription description) != RESULT.OK)
            {
                throw new EventNotFoundException(guid);
            }
            return description;
        }

        public static EventInstance CreateInstance(string path)
        {
            try
            {
                return CreateInstance(PathToGUID(path));
            }
            catch (EventNotFoundException)
            {
                throw new EventNotFoundException(path ?? "");
            }
        }

        public static EventInstance CreateInstance(Guid guid)
        {
            GetEventDescription(guid).createInstance(out EventInstance instance);
            return instance;
        }

        public static void PlayOneShot(string path, Vector3 position = default(Vector3))
        {
            try
            {
                PlayOneShot(PathToGUID(path), position);
            }
            catch (EventNotFoundException)
            {
                UnityEngine.Debug.LogWarning("[FMOD] Event not found: " + path);
            }
        }

        public static void PlayOneShot(Guid guid, Vector3 position = default(Vector3))
        {
            EventInstance instance = CreateInstance(guid);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.start();
            instance.release();
        }

        public static Bus GetBus(string path)
        {
            if (StudioSystem.getBus(path, out Bus bus) != RESULT.OK)
            {
                throw new BusNotFoundException(path);
            }
            return bus;
        }

        // ---- stand-in only: what a test can look at or set ----

        // The latest event starts (at most the last 1024), oldest first.
        public static IReadOnlyList<StartedEvent> startedEvents => state.startedEvents;

        // How many starts there have been in all (not capped).
        public static int startedEventCount => state.startedEventCount;

        public static void ClearStartedEvents()
        {
            state.startedEvents.Clear();
            state.startedEventCount = 0;
        }

        // Only these event paths exist from now on (null: every "event:/..." path exists again).
        public static void RestrictEvents(IEnumerable<string> eventPaths)
        {
            state.RestrictEvents(eventPaths);
        }

        // Drops the Studio system with all its events, buses, parameters and the log (between tests).
        public static void Reset()
        {
            s_state = null;
            IsMuted = false;
        }
    }

    public static partial class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec)
        {
            VECTOR result;
            result.x = vec.x;
            result.y = vec.y;
            result.z = vec.z;
            return result;
        }

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            ATTRIBUTES_3D attributes = default(ATTRIBUTES_3D);
            attributes.forward = ToFMODVector(Vector3.forward);
            attributes.up = ToFMODVector(Vector3.up);
            attributes.position = ToFMODVector(pos);
            return attributes;
        }

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform)
        {
            ATTRIBUTES_3D attributes = default(ATTRIBUTES_3D);
            attributes.forward = ToFMODVector(transform.forward);
            attributes.up = ToFMODVector(transform.up);
            attributes.position = ToFMODVector(transform.position);
            return attributes;
        }

        public static ATTRIBUTES_3D To3DAttributes(this GameObject go)
        {
            return To3DAttributes(go.transform);
        }
    }

    public enum EmitterGameEvent
    {
        None = 0,
        ObjectStart = 1,
        ObjectDestroy = 2,
        ObjectEnable = 11,
        ObjectDisable = 12
    }

    // Plays one event from a GameObject: started and stopped by its game events or by Play()/Stop().
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef]
        public string Event = "";

        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;

        public EmitterGameEvent StopEvent = EmitterGameEvent.None;

        public bool AllowFadeout = true;

        private EventInstance m_instance;

        public EventInstance EventInstance => m_instance;

        public bool IsActive { get; private set; }

        private void Start()
        {
            HandleGameEvent(EmitterGameEvent.ObjectStart);
        }

        private void OnEnable()
        {
            HandleGameEvent(EmitterGameEvent.ObjectEnable);
        }

        private void OnDisable()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDisable);
        }

        private void OnDestroy()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDestroy);
            if (m_instance.isValid())
            {
                m_instance.stop(STOP_MODE.IMMEDIATE);
                m_instance.release();
                m_instance.clearHandle();
            }
        }

        private void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (PlayEvent == gameEvent)
            {
                Play();
            }
            if (StopEvent == gameEvent)
            {
                Stop();
            }
        }

        public void Play()
        {
            if (string.IsNullOrEmpty(Event))
            {
                return;
            }
            if (!m_instance.isValid())
            {
                m_instance = RuntimeManager.CreateInstance(Event);
            }
            m_instance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            m_instance.start();
            IsActive = true;
        }

        public void Stop()
        {
            IsActive = false;
            if (m_instance.isValid())
            {
                m_instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
                m_instance.release();
                m_instance.clearHandle();
            }
        }

        public bool IsPlaying()
        {
            if (!m_instance.isValid())
            {
                return false;
            }
            m_instance.getPlaybackState(out PLAYBACK_STATE playbackState);
            return playbackState != PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            if (m_instance.isValid())
            {
                m_instance.setParameterByName(name, value, ignoreseekspeed);
            }
        }
    }
}
