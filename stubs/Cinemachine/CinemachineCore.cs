// Stand-in for Cinemachine (Cinemachine): the pipeline stages, the camera state passed along them, the lens
// and the damping rule shared by the components.
using UnityEngine;

namespace Cinemachine
{
    public static class CinemachineCore
    {
        public enum Stage
        {
            Body,
            Aim,
            Noise,
            Finalize
        }
    }

    public struct LensSettings
    {
        public static LensSettings Default => new LensSettings(40f, 10f, 0.1f, 5000f, 0f);

        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;

        public LensSettings(float verticalFOV, float orthographicSize, float nearClip, float farClip, float dutch)
        {
            FieldOfView = verticalFOV;
            OrthographicSize = orthographicSize;
            NearClipPlane = nearClip;
            FarClipPlane = farClip;
            Dutch = dutch;
        }
    }

    // what the pipeline works on: the pose the stages write, the lens, and where the camera looks
    public struct CameraState
    {
        public LensSettings Lens;
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
        public Vector3 ReferenceLookAt;
        public bool HasLookAt;
    }

    // the damping of Cinemachine: the part of `initial` to apply this frame so that 99% is covered after dampTime seconds
    internal static class Damper
    {
        const float k_logNegligibleResidual = -4.605170186f;

        public static float Damp(float initial, float dampTime, float deltaTime)
        {
            if (dampTime < 0.0001f || deltaTime < 0.0001f)
                return initial;
            return initial * (1f - Mathf.Exp(k_logNegligibleResidual / dampTime * deltaTime));
        }
    }
}
