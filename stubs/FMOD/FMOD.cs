// Stand-in for the FMOD core API (namespace FMOD): result codes, 3D vectors and attributes, channel groups and DSPs; no audio.
namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_BADCOMMAND,
        ERR_INTERNAL,
        ERR_INVALID_FLOAT,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_NOTREADY,
        ERR_UNSUPPORTED,
        ERR_EVENT_NOTFOUND,
        ERR_STUDIO_UNINITIALIZED,
        ERR_STUDIO_NOT_LOADED,
        ERR_INVALID_STRING,
        ERR_ALREADY_LOCKED,
        ERR_NOT_LOCKED
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }

    // A digital signal processing unit. Nothing is processed here, so a DSP only counts its resets.
    public struct DSP
    {
        internal DspState m_state;

        public bool hasHandle()
        {
            return m_state != null;
        }

        public bool isValid()
        {
            return m_state != null;
        }

        public void clearHandle()
        {
            m_state = null;
        }

        public RESULT reset()
        {
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.resetCount++;
            return RESULT.OK;
        }
    }

    // The mixer group behind a Studio bus. No effects are ever inserted, so it has no DSPs.
    public struct ChannelGroup
    {
        internal ChannelGroupState m_state;

        public bool hasHandle()
        {
            return m_state != null;
        }

        public bool isValid()
        {
            return m_state != null;
        }

        public void clearHandle()
        {
            m_state = null;
        }

        public RESULT getNumDSPs(out int numdsps)
        {
            if (m_state == null)
            {
                numdsps = 0;
                return RESULT.ERR_INVALID_HANDLE;
            }
            numdsps = m_state.dsps.Count;
            return RESULT.OK;
        }

        public RESULT getDSP(int index, out DSP dsp)
        {
            dsp = default(DSP);
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (index < 0 || index >= m_state.dsps.Count)
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            dsp.m_state = m_state.dsps[index];
            return RESULT.OK;
        }
    }

    internal sealed class DspState
    {
        public int resetCount;
    }

    internal sealed class ChannelGroupState
    {
        public readonly global::System.Collections.Generic.List<DspState> dsps = new global::System.Collections.Generic.List<DspState>();
    }
}
