// Stands in for Cinemachine: the virtual cameras, brain and target group keep the values set on them; nothing blends or moves a camera.
using System;
using UnityEngine;

namespace Cinemachine
{
    public static class CinemachineCore
    {
        public enum Stage
        {
            Body,
            Aim,
        }
    }

    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public abstract CinemachineCore.Stage Stage { get; }
    }

    public class CinemachineOrbitalTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset;

        public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Body; } }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        [SerializeField]
        private int m_Priority = 10;

        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }

        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        public GameObject VirtualCameraGameObject
        {
            get { return gameObject; }
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60f };

        public CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage)
        {
            foreach (CinemachineComponentBase component in GetComponentsInChildren<CinemachineComponentBase>(true))
            {
                if (component.Stage == stage)
                {
                    return component;
                }
            }
            return null;
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public bool IsBlending
        {
            get { return false; }
        }
    }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];
    }
}
