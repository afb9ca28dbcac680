/*
 * Instance wrappers that forward to the static ShaderLods methods, so the calls can be wired from
 * the inspector.
 */
using UnityEngine;

[ExecuteInEditMode]

public class ShaderLodsControl : MonoBehaviour {
	
	public void SetLod(int lod) {
		ShaderLods.SetLod(lod);
	}
	
	public void EnableParticleShading(bool enable) {
		ShaderLods.EnableParticleShading(enable);
	}
	
	public void EnableReflectionCubemapBlending(bool enable) {
		ShaderLods.EnableReflectionCubemapBlending(enable);
	}

	public void SetMaxSpecularLights(int max) {
		// Sets the count used, not a cap.
		ShaderLods.SetNumSpecularLights(max);
	}
}
