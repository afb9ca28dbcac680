/*
 * Helpers to build clamped, bilinear, unmipmapped textures in the best supported floating-point
 * format and to map roughness to a specular power; Update and OnDisable do nothing.
 */
using UnityEngine;

[ExecuteInEditMode]

public class LightingTextures : MonoBehaviour {
	/// <summary>
	/// Ordered by preference: the first format the device supports is used.
	/// </summary>
	TextureFormat[] desiredTextureFormats = new TextureFormat[] {
		TextureFormat.RHalf,
		TextureFormat.RFloat,
		TextureFormat.RGHalf,
		TextureFormat.RGFloat,
		TextureFormat.RGBAHalf,
		TextureFormat.RGBAFloat,
	};
	
	void Update () {
	}
	
	void OnDisable () {
	}
	
	TextureFormat GetTextureFormat() {
		for(int i = 0; i < desiredTextureFormats.Length; i++) {
			if(SystemInfo.SupportsTextureFormat(desiredTextureFormats[i])) {
				Debug.Log("Using TextureFormat: " + desiredTextureFormats[i]);
				return desiredTextureFormats[i];
			}
		}
		
		// Chosen only when no listed format is supported, and logged as an error.
		TextureFormat fallbackFormat = TextureFormat.RGBA32;
		Debug.LogError("FALLBACK: Using TextureFormat: " + fallbackFormat);
		return fallbackFormat;
	}
	
	Texture2D CreateTexture(int width, int height) {
		Texture2D tex = new Texture2D(width, height, GetTextureFormat(), false);
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.filterMode = FilterMode.Bilinear;
		tex.anisoLevel = 1;
		return tex;
	}
	
	float RoughnessToSpecPower(float roughness) {
		// Example: roughness 0 gives log(0.998) ≈ -0.002, so a ≈ -4995 and the power is about
		// 2.5e7; roughness 1 gives log(0.03) ≈ -3.51, so the power is about 8.1. Squaring removes
		// the sign.
		float a = 10.0f / Mathf.Log((1.0f - roughness) * 0.968f + 0.03f);
		return a * a;
	}
}
