/*
 * Keeps this object on a car's camera follow position once Setup has been called; the car is set
 * through SetCameraTarget or the inspector.
 */
using UnityEngine;
using Cinemachine;

public class CameraSplineFollower : MonoBehaviour {
    public UnityEngine.Camera Camera {
        get {
            return m_camera;
        }
    }

    [SerializeField]
    private ClientCar m_target;
    [SerializeField]
    private UnityEngine.Camera m_camera;

    private bool m_isSetup;

    /// <summary>
    /// LateUpdate runs after Update, so the car has already moved this frame.
    /// </summary>
    private void LateUpdate() {
        if (m_isSetup) {
            this.transform.position = m_target.GetCameraFollowPos();
        }
    }

    public void Setup() {
        m_isSetup = true;
    }

    public void SetCameraTarget(ClientCar target) {
        m_target = target;
    }
}
