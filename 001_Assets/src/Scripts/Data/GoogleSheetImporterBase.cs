/*
 * ScriptableObject base that holds API client strings, a GoogleOAuth reference and a last-import
 * time stored as text.
 */
using UnityEngine;

public class GoogleSheetImporterBase : ScriptableObject 
{
	public string googleApiClientId;
	public string googleApiSecret;
	public string googleApiRedirect;
	public GoogleOAuth googleAuthentication;
	public string timeOfLastImportInTicks;
}
