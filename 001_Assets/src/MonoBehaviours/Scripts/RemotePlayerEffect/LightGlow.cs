/*
 * Billboard glow that runs each time a camera is about to render it. It optionally turns to face
 * that camera. It can also shrink its uniform scale and/or fade its shared material's _Opacity as
 * the view direction moves away from a configured forward direction. That direction is cached in
 * play mode and recomputed on every call in the editor, so inspector edits show at once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightGlow : MonoBehaviour
{
	/// <summary>
	/// Base uniform scale, multiplied by the angle factor when size scaling is on.
	/// </summary>
	public float Size = 1.0f;

    // Fade glow based on angle.
    public float m_angleLimit = 90.0f;
    public bool m_scaleSizeWithAngle;
    public bool m_scaleOpacityWithAngle;
    public bool m_dontLookAtCamera;
    public float m_forwardRotationX;
    public float m_forwardRotationY;

    private Vector3 m_forward;
    private Material m_glowMaterial;

    private void OnWillRenderObject()
    {
        // Camera.current is the camera rendering right now, so each camera re-aims the glow for
        // its own view.
        DoUpdate(Camera.current);
    }

    private void DoUpdate(Camera cam)
	{
        if (m_forward == Vector3.zero || !Application.isPlaying)
        {
            // +Z rotated by the X/Y Euler angles; it is later taken into the parent's space when
            // there is a parent.
            m_forward = Quaternion.Euler(m_forwardRotationX, m_forwardRotationY, 0) *      
                new Vector3(0.0f, 0.0f, 1.0f);
        }
        // Look at camera (screen is aligned with camera).
        var viewingAngle = cam.transform.position - transform.position;
        // The view vector is captured before LookAt, so turning the glow does not change it.
        if (!m_dontLookAtCamera)
        {
		    transform.LookAt(cam.transform.position);
	    }

        if (m_scaleSizeWithAngle || m_scaleOpacityWithAngle)
        {
            // Calculate "Directional" factor.
            var dir = transform.parent != null ? transform.parent.TransformDirection(m_forward) : m_forward;
            var normDir = Vector3.Normalize(viewingAngle);
            var dot = Vector3.Dot(dir, normDir);

            // Calculate factor.
            var angleLimitFactor = 90.0f / m_angleLimit;
            // Example with a 90 degree limit: dot 1 gives factor 1, dot 0 gives 0, and dot -1
            // gives 1-8, clamped to 0; with a 45 degree limit, dot 0.5 already reaches 0.
            var dirFactor = (1.0f - dot) * angleLimitFactor;
            var absFactor = Mathf.Max(1.0f - dirFactor * dirFactor * dirFactor, 0.0f);

            // Scale size.
            if (m_scaleSizeWithAngle)
            {
                var localSize = absFactor * Size;
                transform.localScale = new Vector3(localSize, localSize, localSize);
            }

            // Scale opacity.
            if (m_scaleOpacityWithAngle)
            {
                if (m_glowMaterial == null || !Application.isPlaying)
                {
                    // sharedMaterial means the opacity change applies to every renderer using this
                    // material.
                    m_glowMaterial = GetComponent<Renderer>().sharedMaterial;
                }

                if (m_glowMaterial != null)
                {
                    m_glowMaterial.SetFloat("_Opacity", absFactor);
                }
            }
        }
        else
        {
            // In play mode the scale is left as it is when no angle scaling is on.
            if (!Application.isPlaying)
            {
                transform.localScale = new Vector3(Size, Size, Size);
            }
        }
	}
}
