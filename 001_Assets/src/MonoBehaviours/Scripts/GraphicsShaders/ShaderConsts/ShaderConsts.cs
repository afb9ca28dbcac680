/*
 * Publishes inspector values, plus the first directional light's direction and squared colour, as
 * global shader properties. In a player this happens once in Update; in the editor it happens
 * every frame, so edits show at once. In edit mode Awake also applies the shader LOD for the
 * current quality level.
 */
using UnityEngine;

[ExecuteInEditMode]

public class ShaderConsts : MonoBehaviour {
	/// <summary>
	/// Stays true after the first Update, which stops further writes outside the editor.
	/// </summary>
	bool ConstsInitialised = false;

	public float LightmapScale = 2.0f;
	public float LightmapSpecScale = 1.0f;
	public Color ReflectionCubemapAmbientColor = new Color(0.1f, 0.1f, 0.1f, 0.0f);
	public Color ReflectionCubemapSkyColor = new Color(0.25f, 0.25f, 0.25f, 0.0f);
	
	void Awake () {
		if(Application.isEditor && !Application.isPlaying) {
			ShaderLods.SetLod(QualitySettings.GetQualityLevel());
		}
	}
	
	void Update () {
		// Lasy init so we overwrite any thing else that's setting these consts.
		// However re-initialise for the editor.
		if(ConstsInitialised && !Application.isEditor) {
			return;
		}
		
		Shader.SetGlobalFloat("_LightmapScale", LightmapScale);
		Shader.SetGlobalFloat("_LightmapSpecScale", LightmapSpecScale);
		Shader.SetGlobalColor("_ReflectionCubemapAmbientColor", ReflectionCubemapAmbientColor);
		Shader.SetGlobalColor("_ReflectionCubemapSkyColor", ReflectionCubemapSkyColor);

		// Searches layer 0 only, and only the first light found is used; with none, the two light
		// globals keep whatever value they had.
		Light[] dirLights = Light.GetLights(LightType.Directional, 0);
		if(dirLights.Length >= 1) {
			Light envLight = dirLights[0];
			// The negated forward vector points from the scene toward the light.
			Shader.SetGlobalVector("_EnvLightDir", -envLight.transform.forward);
			Shader.SetGlobalVector("_EnvLightColor", ToLinear(envLight.color * envLight.intensity));
		}
		
		ConstsInitialised = true;
	}
	
	public static Vector4 ToLinear(Color col) {
		// Squaring approximates gamma-to-linear conversion, e.g. 0.5 becomes 0.25; alpha is passed
		// through.
		return new Vector4(col.r * col.r, col.g * col.g, col.b * col.b, col.a);
	}
	
	public static Vector4 ToLinear(Color col, float alpha) {
		return new Vector4(col.r * col.r, col.g * col.g, col.b * col.b, alpha);
	}
	
	public static Color EnergyConserve(Color diff, Color spec) {
		// spec = linear spec value
		// return diff = linear diffuse value
		float d = Mathf.Max(1.0f - spec.maxColorComponent, 0.0f); // Approx E - R
		// Example: a brightest specular channel of 0.3 gives d = 0.7, so diffuse RGB is scaled by
		// 0.7; specular at 1 or above zeroes it.
		return new Color(diff.r * d, diff.g * d, diff.b * d, diff.a);
	}
}
