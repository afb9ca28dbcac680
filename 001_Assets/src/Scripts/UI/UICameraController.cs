using UnityEngine;

/// <summary>
/// The camera that the UI canvases render into; screens find it through the static accessors.
/// </summary>
[RequireComponent(typeof(Camera))]
public class UICameraController : MonoBehaviour
{
    private static UICameraController s_instance;

    private Camera m_camera;

    public static bool HasInstance
    {
        get { return s_instance != null; }
    }

    public static Camera Camera
    {
        get { return s_instance != null ? s_instance.m_camera : null; }
    }

    private void Awake()
    {
        s_instance = this;
        m_camera = GetComponent<Camera>();
    }

    private void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }
}
