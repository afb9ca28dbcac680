/*
 * Builds the app version string sent to the backend by reducing the platform bundle version to
 * major.minor with a fixed 00 patch.
 */
using System;
using UnityEngine;

public class ZalnoviaBackend_RESTAPI_Helpers
{
    private static string[] AppVersionSeparators = new string[] { "." };
    private const string AppVersionStringFormat = "{0}.{1}.00";


    public static string GetSafeAppVersion()
    {
        string platformBundleVersion = ZalnoviaCore.GetBundleVersion();
        // Empty parts are dropped, so "2.7.13" gives "2.7.00" and "1..4" gives "1.4.00"; a single
        // part such as "3" throws.
        string[] appVersionComponents = platformBundleVersion.Split(AppVersionSeparators, StringSplitOptions.RemoveEmptyEntries);
        if (appVersionComponents.Length < 2)
        {
            throw new Exception("Invalid App Version set! ZalnoviaCore.GetBundleVersion() is expected to return at least a two-part identifier (eg Major.Minor)");
        }
        else
        {
            return String.Format(AppVersionStringFormat, appVersionComponents[0], appVersionComponents[1]);
        }
    }
}
