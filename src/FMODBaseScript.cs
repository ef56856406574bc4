/*
 * Car sound components build on this base: it owns FMOD Studio event instances and keeps them fed
 * with the car's speed, a volume that depends on the camera and the car's 3D position. Derived
 * classes create their events through CreateNode or its wrappers, which resolve the path through a
 * fallback chain and add the wrapper to a shared node list. They must do this before calling
 * base.OnEnableHandler, because that call places every listed node in 3D space. Each update pushes
 * speed, volume and position to all listed nodes, and disabling releases and forgets them.
 * FMODEventNode wraps one event instance, while FMODEventParameter and Parameter cache parameter
 * handles and filter writes.
 */
using System;
using System.Collections.Generic;
using FMOD;
using FMODUnity;
using UnityEngine;
using Studio = FMOD.Studio;

public class FMODBaseScript : PelvaLix.BaseScript
{
    /// <summary>
    /// Filled lazily by raceCar from the parent hierarchy.
    /// </summary>
    private RaceCar m_raceCar;

    protected const string voidSoundEvent = "event:/GameEvents/Void";

    protected const string SWAP_SOUND_TEMPLATE = "event:/GameEvents/Engines/{0}/{1}";

    protected const string CAR_SOUND_TEMPLATE = "event:/GameEvents/Cars/{0}/{1}";

    /// <summary>
    /// Position source for every node: the parent Rigidbody's transform when one exists, otherwise
    /// this object's own transform.
    /// </summary>
    private Transform m_cachedTransform;

    private Rigidbody m_cachedRigidbody;

    /// <summary>
    /// Holds every node created through CreateNode. Updates and release iterate this list, so a
    /// node created any other way gets no speed, volume or position.
    /// </summary>
    private List<FMODEventNode> m_nodes = new List<FMODEventNode>();

    /// <summary>
    /// Set when an event path fails to resolve or an instance throws during construction; once set,
    /// every later OnEnableHandler returns false.
    /// </summary>
    private bool m_someCreateOperationsFailed;

    protected GamePrefs m_prefs;

    private CameraSwitch m_cameraSwitch;

    /// <summary>
    /// Returns the cached car or searches the parents again. A miss stays null and is searched
    /// again on the next access, and Unity's equality makes a destroyed car count as missing.
    /// </summary>
    public RaceCar raceCar
    {
        get
        {
            if (m_raceCar != null)
            {
                return m_raceCar;
            }
            return m_raceCar = GetComponentInParent<RaceCar>();
        }
    }

    protected override bool OnEnableHandler()
    {
        if (m_someCreateOperationsFailed)
        {
            return false;
        }
        if (!raceCar)
        {
            return false;
        }
        if (m_prefs == null)
        {
            m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        }
        if (m_cameraSwitch == null)
        {
            m_cameraSwitch = CameraSwitch.instance;
        }
        // Looked up again on every enable rather than cached once.
        m_cachedRigidbody = GetComponentInParent<Rigidbody>();
        m_cachedTransform = (m_cachedRigidbody ? m_cachedRigidbody.transform : GetComponent<Transform>());
        // Runs after derived classes have created their nodes, so fresh events are placed before
        // the first update.
        Set3DAttributes();
        return base.OnEnableHandler();
    }

    protected override void OnDisableHandler()
    {
        base.OnDisableHandler();
        // Stops and releases each instance, then empties the list, so the next enable's CreateNode
        // calls start from an empty list.
        m_nodes.ForEach(delegate (FMODEventNode x)
        {
            x.Release();
        });
        m_nodes.Clear();
    }

    protected override void UpdateHandler(float dt)
    {
        base.UpdateHandler(dt);
        if (BaseCar.IsNull(raceCar))
        {
            return;
        }
        UpdateSound(dt);
    }

    /// <summary>
    /// Volume for the Spot parameter: the camera's target car gets targetCarVolume and every other
    /// car gets otherCarsVolume. It is 1 when no camera switch was found at enable time.
    /// </summary>
    protected virtual float GetVolume()
    {
        if (m_cameraSwitch != null)
        {
            if (!(raceCar == m_cameraSwitch.targetRaceCar))
            {
                return m_prefs.globals.otherCarsVolume;
            }
            return m_prefs.globals.targetCarVolume;
        }
        return 1f;
    }

    protected virtual void UpdateSound(float dt)
    {
        BaseState current = States.current;
        float carSpeedMPHValue = raceCar.pelvaLix.speedMPH;
        // GetVolume is called once per node, so an override is consulted for each node on each
        // update.
        foreach (FMODEventNode node in m_nodes)
        {
            node.SetCarSpeedMPHValue(carSpeedMPHValue);
            node.SetCarSpotVolume(GetVolume());
        }
        // Position is refreshed on every update so moving cars keep their 3D placement.
        Set3DAttributes();
    }

    /// <summary>
    /// Fixed-path variant. A path with no {0}/{1} placeholders, such as the ignition event, comes
    /// back from string.Format unchanged, so the car name and "void" are ignored.
    /// </summary>
    protected bool CreateCarNamedNode(ref FMODEventNode eventNode, string eventRef, string fallbackEventRef = "event:/GameEvents/Void")
    {
        return CreateCustomCarNamedNode(ref eventNode, eventRef, raceCar.metaInfo.name, "void", fallbackEventRef);
    }

    /// <summary>
    /// Fills a two-slot template: slot 0 gets metaName, or the car's meta name when metaName is
    /// null or empty, and slot 1 gets eventName. With CAR_SOUND_TEMPLATE, metaName "Sedan" and
    /// eventName "Engine", the path is event:/GameEvents/Cars/Sedan/Engine. Returns false without
    /// touching eventNode when the car or its meta info is missing.
    /// </summary>
    protected bool CreateCustomCarNamedNode(ref FMODEventNode eventNode, string eventRef, string metaName, string eventName, string fallbackEventRef = "event:/GameEvents/Void")
    {
        if (raceCar == null || raceCar.metaInfo == null)
        {
            return false;
        }
        string text = string.IsNullOrEmpty(metaName) ? raceCar.metaInfo.name : metaName;
        return CreateNode(ref eventNode, string.Format(eventRef, text, eventName), fallbackEventRef);
    }

    /// <summary>
    /// Resolves the path, constructs the wrapper, registers its SpeedMPH and Spot parameters and
    /// adds it to the shared list. When no path in the fallback chain exists, it returns false and
    /// sets the failure flag. A construction exception is logged, nulls eventNode and also sets the
    /// flag.
    /// </summary>
    protected bool CreateNode(ref FMODEventNode eventNode, string eventRef, string fallbackEventRef = "event:/GameEvents/Void")
    {
        eventRef = ResolveEventLink(eventRef, fallbackEventRef);
        if (string.IsNullOrEmpty(eventRef))
        {
            m_someCreateOperationsFailed = true;
            return false;
        }
        try
        {
            eventNode = new FMODEventNode(eventRef);
            eventNode.RegisterParameters();
            m_nodes.Add(eventNode);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("FMOD: CreateNode error: " + ex.Message);
            eventNode = null;
            m_someCreateOperationsFailed = true;
        }
        return true;
    }

    /// <summary>
    /// Creates a node only when eventRef itself is known to the Studio system, so the fallback
    /// never comes into play here. An unknown path yields null without setting the failure flag.
    /// </summary>
    protected FMODEventNode CreateNodeIfExist(string eventRef)
    {
        Guid guid;
        if (FMODUnity.RuntimeManager.StudioSystem.lookupID(eventRef, out guid) == RESULT.OK)
        {
            FMODEventNode eventNode = null;
            CreateNode(ref eventNode, eventRef, voidSoundEvent);
            return eventNode;
        }
        return null;
    }

    /// <summary>
    /// Tries eventLink, then defaultLink, then the void event, and returns the first that the
    /// Studio system can map to a GUID; a non-zero lookup result means not OK. If none maps, the
    /// empty string makes CreateNode fail.
    /// </summary>
    private string ResolveEventLink(string eventLink, string defaultLink = "event:/GameEvents/Void")
    {
        Guid guid;
        string text = eventLink;
        Studio.System studioSystem = FMODUnity.RuntimeManager.StudioSystem;
        if (studioSystem.lookupID(text, out guid) != 0)
        {
            text = defaultLink;
            if (studioSystem.lookupID(text, out guid) != 0)
            {
                text = voidSoundEvent;
                if (studioSystem.lookupID(text, out guid) != 0)
                {
                    text = "";
                }
            }
        }
        return text;
    }

    protected void Set3DAttributes()
    {
        // One attribute set is computed per call and shared by all nodes, since they all sit on
        // the same car.
        ATTRIBUTES_3D attributes = To3DAttributes(m_cachedTransform, m_cachedRigidbody);
        foreach (FMODEventNode node in m_nodes)
        {
            node.Set3DAttributes(attributes);
        }
    }

    private static ATTRIBUTES_3D To3DAttributes(Transform paramTransform, Rigidbody rigidbody)
    {
        ATTRIBUTES_3D result = default(ATTRIBUTES_3D);
        Quaternion rotation = paramTransform.rotation;
        // Orientation is passed as the rotated forward and up unit vectors.
        Vector3 vector = rotation * Vector3.forward;
        Vector3 vector2 = rotation * Vector3.up;
        Vector3 position = paramTransform.position;
        result.forward = ToFMODVector(vector);
        result.up = ToFMODVector(vector2);
        result.position = ToFMODVector(position);
        // Without a Rigidbody, velocity keeps its default of zero.
        if (rigidbody)
        {
            result.velocity = ToFMODVector(rigidbody.velocity);
        }
        return result;
    }

    /// <summary>
    /// Copies the components one to one, with no axis or handedness conversion.
    /// </summary>
    private static VECTOR ToFMODVector(Vector3 vec)
    {
        VECTOR result;
        result.x = vec.x;
        result.y = vec.y;
        result.z = vec.z;
        return result;
    }

    /// <summary>
    /// Handle to one named parameter of a node's event description. If the event does not define
    /// the name, isFailedInit is set and id keeps its default; reads then return 0 and the node
    /// drops writes.
    /// </summary>
    public class FMODEventParameter
    {
        /// <summary>
        /// Frame of the last successful write. It starts at int.MinValue so the first write is
        /// never blocked.
        /// </summary>
        private int m_lastFrameSetValue = int.MinValue;

        private FMODEventNode m_node;

        public string name { get; }

        public Studio.PARAMETER_ID id { get; }

        public bool isFailedInit { get; }

        public float value
        {
            get
            {
                if (!isFailedInit)
                {
                    return m_node.GetParameterValue(id);
                }
                return 0f;
            }
            // Drops NaN and infinity, writes at most once per frame and skips values equal to the
            // current event value. For example, of two differing writes in one frame only the
            // first reaches FMOD.
            set
            {
                if (float.IsNaN(value) || float.IsInfinity(value))
                {
                    return;
                }
                int frameCount = Time.frameCount;
                if (m_lastFrameSetValue != frameCount && value != m_node.GetParameterValue(id))
                {
                    m_lastFrameSetValue = frameCount;
                    m_node.SetParameter(this, value);
                }
            }
        }

        public FMODEventParameter(FMODEventNode node, string paramName, bool requireLog = false)
        {
            m_node = node;
            name = paramName;
            RESULT parameterDescriptionByName = node.eventDescription.getParameterDescriptionByName(paramName, out var description);
            if (parameterDescriptionByName != 0)
            {
                if (requireLog)
                {
                    GameLog.Print(AlertLevel.Error, "Sound", "FMOD event parameter " + name + " is failed initialization: " + parameterDescriptionByName);
                }
                isFailedInit = true;
            }
            else
            {
                id = description.id;
            }
        }

        public override string ToString()
        {
            return string.Format("'{0}' {{{1},{2}}}'", name, id.data1, id.data2);
        }
    }

    /// <summary>
    /// Wraps one FMOD event instance with its description and the optional SpeedMPH and Spot
    /// parameters used by the base update. It also keeps a list of extra parameters that Parameter
    /// reaches by index.
    /// </summary>
    public class FMODEventNode
    {
        private Studio.EventInstance m_event;

        private Studio.EventDescription m_eventDescription;

        private List<FMODEventParameter> m_params = new List<FMODEventParameter>();

        private FMODEventParameter m_speedMPH;

        private FMODEventParameter m_spotVolume;

        public Studio.EventDescription eventDescription => m_eventDescription;

        public FMODEventNode(string eventRef)
        {
            // A failed description lookup is only logged; construction still completes.
            m_event = RuntimeManager.CreateInstance(eventRef);
            RESULT description = m_event.getDescription(out m_eventDescription);
            if (description != 0)
            {
                GameLog.Print(AlertLevel.Error, "Sound", "FMOD get description event " + m_event.ToString() + " is failed: " + description);
            }
        }

        public void RegisterParameters()
        {
            // Each parameter is created only when the event defines it. Otherwise the field stays
            // null and SetCarSpeedMPHValue or SetCarSpotVolume does nothing.
            if (m_eventDescription.getParameterDescriptionByName("SpeedMPH", out var _) == RESULT.OK)
            {
                m_speedMPH = new FMODEventParameter(this, "SpeedMPH");
            }
            if (m_eventDescription.getParameterDescriptionByName("Spot", out var _) == RESULT.OK)
            {
                m_spotVolume = new FMODEventParameter(this, "Spot");
            }
        }

        public void Start()
        {
            m_event.start();
        }

        public void Stop(Studio.STOP_MODE mode)
        {
            m_event.stop(mode);
        }

        /// <summary>
        /// Starts or stops only on a mismatch. STARTING counts as playing, so a start already in
        /// progress is not repeated, and stopping here is immediate, without fade-out.
        /// </summary>
        public void SetPlaybackState(bool playingState)
        {
            if (m_event.hasHandle())
            {
                bool flag = IsPlaying();
                if (flag && !playingState)
                {
                    m_event.stop(Studio.STOP_MODE.IMMEDIATE);
                }
                else if (!flag && playingState)
                {
                    m_event.start();
                }
            }
        }

        public bool IsPlaying()
        {
            m_event.getPlaybackState(out var state);
            return state == Studio.PLAYBACK_STATE.PLAYING || state == Studio.PLAYBACK_STATE.STARTING;
        }

        public float GetParameterValue(string nameParam)
        {
            m_event.getParameterByName(nameParam, out var value);
            return value;
        }

        public float GetParameterValue(Studio.PARAMETER_ID id)
        {
            m_event.getParameterByID(id, out var value);
            return value;
        }

        public void SetParameter(FMODEventParameter param, float value)
        {
            if (!param.isFailedInit)
            {
                m_event.setParameterByID(param.id, value);
            }
        }

        /// <summary>
        /// Appends a parameter handle and returns a Parameter holding its list index. A name the
        /// event lacks still gets an index, and the failed-init check drops writes through it.
        /// </summary>
        public Parameter RegisterParameter(string name)
        {
            m_params.Add(new FMODEventParameter(this, name));
            return new Parameter(this, m_params.Count - 1);
        }

        private void SetParameterValue(int index, float value)
        {
            m_params[index].value = value;
        }

        /// <summary>
        /// Guarded by hasHandle, so a second call does nothing. clearHandle makes later hasHandle
        /// checks return false.
        /// </summary>
        public void Release()
        {
            if (m_event.hasHandle())
            {
                m_event.stop(Studio.STOP_MODE.IMMEDIATE);
                m_event.release();
                m_event.clearHandle();
                m_params.Clear();
            }
        }

        public void Set3DAttributes(ATTRIBUTES_3D attributes)
        {
            m_event.set3DAttributes(attributes);
        }

        public void SetCarSpeedMPHValue(float value)
        {
            if (m_speedMPH != null)
            {
                m_speedMPH.value = value;
            }
        }

        public void SetCarSpotVolume(float value)
        {
            if (m_spotVolume != null)
            {
                m_spotVolume.value = value;
            }
        }

        /// <summary>
        /// Index-based handle returned by RegisterParameter, so callers can set a value without
        /// holding the parameter object; an ID of -1 is treated as unbound.
        /// </summary>
        public class Parameter
        {
            private FMODEventNode m_host;

            public int ID { get; private set; }

            public Parameter(FMODEventNode host, int ID)
            {
                this.ID = ID;
                m_host = host;
            }

            public void SetValue(float value)
            {
                if (ID != -1)
                {
                    m_host.SetParameterValue(ID, value);
                }
            }
        }
    }
}
