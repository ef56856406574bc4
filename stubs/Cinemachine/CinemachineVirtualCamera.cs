// Stand-in for Cinemachine (Cinemachine): virtual cameras keep their priority, targets and lens; each
// LateUpdate the pipeline components on the same object (Body, then Aim, then Noise) place the camera's
// transform. There is no brain: nothing copies the pose or lens onto a Unity Camera.
using System;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {

        public abstract Transform LookAt { get; set; }
        public abstract Transform Follow { get; set; }

        // false until the pipeline has run once since the camera was enabled: the first pose is not damped
        public bool PreviousStateIsValid { get; set; }

        protected virtual void OnEnable()
        {
            PreviousStateIsValid = false;
        }
    }

    [DisallowMultipleComponent]
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        static readonly CinemachineCore.Stage[] s_pipeline =
        {
            CinemachineCore.Stage.Body, CinemachineCore.Stage.Aim, CinemachineCore.Stage.Noise
        };

        public Transform m_LookAt;
        public Transform m_Follow;
        public LensSettings m_Lens = LensSettings.Default;

        public override Transform LookAt
        {
            get => m_LookAt;
            set => m_LookAt = value;
        }

        public override Transform Follow
        {
            get => m_Follow;
            set => m_Follow = value;
        }

        public CameraState State { get; private set; }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T component = GetComponent<T>();
            return component ? component : null;
        }

        public CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage)
        {
            foreach (CinemachineComponentBase component in GetComponents<CinemachineComponentBase>())
            {
                if (component && component.Stage == stage)
                    return component;
            }
            return null;
        }

        // a stage holds one component: adding one replaces the component already in its stage
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T existing = GetCinemachineComponent<T>();
            if (existing)
                return existing;
            T added = gameObject.AddComponent<T>();
            foreach (CinemachineComponentBase component in GetComponents<CinemachineComponentBase>())
            {
                if (component && component != added && component.Stage == added.Stage)
                    DestroyImmediate(component);
            }
            return added;
        }

        public void DestroyCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T component = GetCinemachineComponent<T>();
            if (component)
                DestroyImmediate(component);
        }

        protected virtual void LateUpdate()
        {
            var state = new CameraState
            {
                Lens = m_Lens,
                RawPosition = transform.position,
                RawOrientation = transform.rotation
            };
            if (m_LookAt)
            {
                state.ReferenceLookAt = m_LookAt.position;
                state.HasLookAt = true;
            }
            float deltaTime = PreviousStateIsValid ? Time.deltaTime : -1f;
            foreach (CinemachineCore.Stage stage in s_pipeline)
            {
                CinemachineComponentBase component = GetCinemachineComponent(stage);
                if (component && component.enabled && component.IsValid)
                    component.MutateCameraState(ref state, deltaTime);
            }
            if (state.RawPosition != transform.position)
                transform.position = state.RawPosition;
            if (state.RawOrientation != transform.rotation)
                transform.rotation = state.RawOrientation;
            State = state;
            PreviousStateIsValid = true;
        }
    }
}
