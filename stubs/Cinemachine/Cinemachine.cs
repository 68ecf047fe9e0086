// Stand-in for Cinemachine 2.x: virtual cameras and a brain that puts the live camera's pose on its output camera.
using System;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public static class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }
    }

    public struct CameraState
    {
        public Vector3 RawPosition, PositionCorrection;
        public Quaternion RawOrientation;
        public Vector3 CorrectedPosition => RawPosition + PositionCorrection;
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        static int enableCount;
        [NonSerialized] internal int enabledAt;
        public int Priority = 10;
        public Transform Follow, LookAt;
        void OnEnable() => enabledAt = ++enableCount;
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        // The pipeline components sit on the camera's own GameObject.
        public CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage)
            => GetComponents<CinemachineComponentBase>().FirstOrDefault(c => c.Stage == stage);
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public abstract CinemachineCore.Stage Stage { get; }
    }

    // Body: keeps the camera m_CameraDistance behind its Follow target along the camera's forward.
    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_CameraDistance = 10;
        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Body;
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
        // The brain calls this after each stage; the host may call it directly.
        public void InvokePostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
            => PostPipelineStageCallback(vcam, stage, ref state, deltaTime);
    }

    // Keeps the camera inside m_BoundingVolume (the nearest point of its box) after the Body stage.
    public class CinemachineConfiner : CinemachineExtension
    {
        public Collider m_BoundingVolume;
        [NonSerialized] bool displaced;
        public bool CameraWasDisplaced(CinemachineVirtualCameraBase vcam) => displaced;
        protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            if (stage != CinemachineCore.Stage.Body) return;
            var p = state.CorrectedPosition;
            var c = m_BoundingVolume ? m_BoundingVolume.ClosestPoint(p) : p;
            displaced = c != p;
            state.PositionCorrection += c - p;
        }
    }

    // No impulses are raised; the gain keeps its value.
    public class CinemachineImpulseListener : MonoBehaviour
    {
        public float m_Gain = 1;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public Camera OutputCamera => GetComponent<Camera>();

        // The live camera: the enabled one with the highest Priority, the most recently enabled on a tie.
        void LateUpdate()
        {
            var vcam = FindObjectsByType<CinemachineVirtualCameraBase>(FindObjectsSortMode.None).Where(v => v.isActiveAndEnabled)
                .OrderByDescending(v => v.Priority).ThenByDescending(v => v.enabledAt).FirstOrDefault();
            if (!vcam) return;
            var vt = vcam.transform;
            var state = new CameraState { RawPosition = vt.position, RawOrientation = vt.rotation };
            if (vcam.Follow && (vcam as CinemachineVirtualCamera)?.GetCinemachineComponent(CinemachineCore.Stage.Body) is CinemachineFramingTransposer ft)
                vt.position = state.RawPosition = vcam.Follow.position - vt.forward * ft.m_CameraDistance;
            var extensions = vcam.GetComponents<CinemachineExtension>().Where(e => e.enabled).ToArray();
            foreach (CinemachineCore.Stage stage in Enum.GetValues(typeof(CinemachineCore.Stage)))
                foreach (var e in extensions) e.InvokePostPipelineStageCallback(vcam, stage, ref state, Time.deltaTime);
            transform.SetPositionAndRotation(state.CorrectedPosition, state.RawOrientation);
        }
    }
}
