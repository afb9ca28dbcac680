/*
 * Static global render-quality state. SetLod enables exactly one SHADER_LOD_n keyword for lod 0 to
 * 2 and applies a fixed preset: the particle shading keyword, Unity shadow settings, and stored
 * flags for cubemap blending, specular light count and particle resolution. It then reads the
 * scene resolution scale from PlayerPrefs. Create applies the current quality level.
 */
using UnityEngine;

public static class ShaderLods {
	/// <summary>
	/// These values double as the numeric suffixes of the SHADER_LOD_ keywords.
	/// </summary>
	public const int HighLod = 2;
	public const int MidLod = 1;
	public const int LowLod = 0;

	public const int MinSpecularLights = 1;
	public const int MaxSpecularLights = 2;

	public const string ParticleShadingKeyword = "PARTICLE_SHADING";
	
	public static string[] ReflectionCubemapKeywords = new string[]{
		"REFLECTION_CUBEMAP_SINGLE",
		"REFLECTION_CUBEMAP_BLEND"
	};
	
	public static string[] SpecularLightKeywords = new string[]{
		"ONE_SPEC_LIGHT",
		"TWO_SPEC_LIGHTS",
	};
	
	/// <summary>
	/// Values are divisors of the full resolution, e.g. Quarter is 4.
	/// </summary>
	public enum ResolutionScale {
		Full = 1,
		Half = 2,
		Quarter = 4,
		Eighth = 8,
	};
	
	/// <summary>
	/// Reads as HighLod until SetLod runs.
	/// </summary>
	static int m_lod = HighLod;
	public static int Lod {
		get { return m_lod; }
		private set { m_lod = value; }
	}
	
	/// <summary>
	/// These default to false and 0 until SetLod or the setters below assign them.
	/// </summary>
	public static bool ParticleShading { get; private set; }
	public static bool ReflectionCubemapBlending { get; private set; }
	public static int NumSpecularLights { get; private set; }
	
	static ResolutionScale m_depthResolutionScale = ResolutionScale.Full;
	public static ResolutionScale DepthResolutionScale {
		get { return m_depthResolutionScale; }
		private set { m_depthResolutionScale = value; }
	}
	
	static ResolutionScale m_particleResolutionScale = ResolutionScale.Full;
	public static ResolutionScale ParticleResolutionScale {
		get { return m_particleResolutionScale; }
		private set { m_particleResolutionScale = value; }
	}
	
	static ResolutionScale m_sceneResolutionScale = ResolutionScale.Full;
	public static ResolutionScale SceneResolutionScale {
		get { return m_sceneResolutionScale; }
		private set { m_sceneResolutionScale = value; }
	}
	
	public static void Create() {
		SetLod(QualitySettings.GetQualityLevel());
	}
	
	public static string GetLodKeyword(int lod) {
		return "SHADER_LOD_" + lod;
	}
	
	public static void SetLod(int lod) {
		Lod = lod;
		
		// Every LOD keyword from 0 to 2 is toggled, so an in-range lod leaves exactly one enabled;
		// an out-of-range lod disables all three.
		for(int i = LowLod; i <= HighLod; i++) {
			string keyword = GetLodKeyword(i);
			if(i == lod) {
				Shader.EnableKeyword(keyword);
			} else {
				Shader.DisableKeyword(keyword);
			}
		}
		
		// The LOD override the rest of the settings.
		if(lod == HighLod) {
			// The preset calls run after the keyword loop, so a LOD change overwrites any earlier
			// per-feature setting.
			EnableParticleShading(true);
			EnableReflectionCubemapBlending(true);
			SetNumSpecularLights(MaxSpecularLights);
			SetParticleResolutionScale(ResolutionScale.Full);
			
			QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
			QualitySettings.shadowCascades = 1;
			QualitySettings.shadowDistance = 40.0f;
			
		} else if(lod == MidLod) {
			EnableParticleShading(false);
			EnableReflectionCubemapBlending(false);
			SetNumSpecularLights(MinSpecularLights);
			SetParticleResolutionScale(ResolutionScale.Half);
			
			QualitySettings.shadowResolution = ShadowResolution.High;
			QualitySettings.shadowCascades = 1;
			QualitySettings.shadowDistance = 30.0f;
			
		} else {
			// Reached by any lod other than 1 or 2, so SetLod(5) gets the low preset with no LOD
			// keyword enabled.
			EnableParticleShading(false);
			EnableReflectionCubemapBlending(false);
			SetNumSpecularLights(MinSpecularLights);
			SetParticleResolutionScale(ResolutionScale.Quarter);

			QualitySettings.shadowResolution = ShadowResolution.Medium;
			QualitySettings.shadowCascades = 1;
			QualitySettings.shadowDistance = 20.0f;
			
		}
		
		// A missing "ScreenRes" key falls back to Full; the stored int is cast straight to the
		// enum.
		SetSceneResolutionScale((ResolutionScale)PlayerPrefs.GetInt("ScreenRes", (int)ResolutionScale.Full));
	}
	
	/// <summary>
	/// Unlike the setters below, this one also toggles a global shader keyword.
	/// </summary>
	public static void EnableParticleShading(bool enable) {
		ParticleShading = enable;
		if(enable) {
			Shader.EnableKeyword(ParticleShadingKeyword);
		} else {
			Shader.DisableKeyword(ParticleShadingKeyword);
		}
	}
	
	/// <summary>
	/// Only records the flag, for other code to read.
	/// </summary>
	public static void EnableReflectionCubemapBlending(bool enable) {
		ReflectionCubemapBlending = enable;
	}

	public static void SetNumSpecularLights(int max) {
		NumSpecularLights = max;
	}
	
	public static void SetParticleResolutionScale(ResolutionScale scale) {
		ParticleResolutionScale = scale;
	}
	
	public static void SetSceneResolutionScale(ResolutionScale scale) {
		SceneResolutionScale = scale;
	}
}
