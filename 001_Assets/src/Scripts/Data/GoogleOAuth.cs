using UnityEngine;

/// <summary>
/// Stores all the credentials required for OAuth security.
/// </summary>
[CreateAssetMenu(menuName = "Google/oAuth")]
public class GoogleOAuth : ScriptableObject
{
	/// <summary>
	/// These are plain serialized strings, so they are stored in the asset as entered.
	/// </summary>
	public string apiKey;
	public string secret;
	public string scope;
	public string projectName;
	/// <summary>
	/// The initializer only applies to newly created assets. Existing assets keep their serialized
	/// port.
	/// </summary>
	public int authPort = 7896;
}
