// Stands in for Unity's engine API: AndroidJavaObject, AndroidJavaClass, AndroidJNIHelper; the device's plain stand-in, answering the Java calls the client makes (build values, a stable device id per data folder, locale, memory).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private const string k_deviceIdFile = "android_id.txt";
        internal readonly string m_className;
        private readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = className;
        }

        internal object Value { get; set; }

        public void Dispose()
        {
        }

        public IntPtr GetRawObject()
        {
            return IntPtr.Zero;
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            return m_fields.TryGetValue(fieldName, out object v) ? (FieldType)Convert(v, typeof(FieldType)) : default(FieldType);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return (FieldType)Convert(StaticField(fieldName), typeof(FieldType));
        }

        public void Call(string methodName, params object[] args)
        {
            Answer(methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Convert(Answer(methodName, args), typeof(ReturnType));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Answer(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Convert(Answer(methodName, args), typeof(ReturnType));
        }

        private static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(AndroidJavaObject))
            {
                AndroidJavaObject o = new AndroidJavaObject("java.lang.String");
                o.Value = value;
                return o;
            }
            if (value is AndroidJavaObject boxed && boxed.Value != null)
            {
                return Convert(boxed.Value, type);
            }
            return System.Convert.ChangeType(value, type);
        }

        private static string Arg(object[] args, int index)
        {
            if (args == null || args.Length <= index)
            {
                return null;
            }
            object a = args[index] is AndroidJavaObject o ? o.Value : args[index];
            return a != null ? a.ToString() : null;
        }

        private object StaticField(string fieldName)
        {
            switch (m_className + "." + fieldName)
            {
                case "android.os.Build.MANUFACTURER":
                    return "StandIn";
                case "android.os.Build.MODEL":
                    return "StandIn Device";
                case "com.unity3d.player.UnityPlayer.currentActivity":
                    return new AndroidJavaObject("android.app.Activity");
                case "android.content.Context.UI_MODE_SERVICE":
                    return "uimode";
                case "android.content.res.Configuration.UI_MODE_TYPE_TELEVISION":
                    return 4;
                case "android.os.Environment.DIRECTORY_PICTURES":
                    return "Pictures";
                case "android.os.Environment.MEDIA_MOUNTED":
                    return "mounted";
            }
            throw new InvalidOperationException("AndroidJavaObject stand-in: no static field " + m_className + "." + fieldName);
        }

        private object Answer(string methodName, object[] args)
        {
            switch (m_className + "." + methodName)
            {
                case "android.app.Activity.getSystemService":
                case "android.content.Context.getSystemService":
                    return new AndroidJavaObject(Arg(args, 0) == "uimode" ? "android.app.UiModeManager" : "android.app.ActivityManager");
                case "android.app.UiModeManager.getCurrentModeType":
                    return 1;
                case "android.app.Activity.getIntent":
                    return new AndroidJavaObject("android.content.Intent");
                case "android.content.Intent.hasExtra":
                    return false;
                case "android.content.Intent.getExtras":
                    return new AndroidJavaObject("android.os.Bundle");
                case "android.os.Bundle.getString":
                    return null;
                case "android.app.Activity.getApplicationContext":
                    return new AndroidJavaObject("android.content.Context");
                case "android.app.Activity.getContentResolver":
                    return new AndroidJavaObject("android.content.ContentResolver");
                case "android.app.Activity.getPackageManager":
                    return new AndroidJavaObject("android.content.pm.PackageManager");
                case "android.content.pm.PackageManager.getLaunchIntentForPackage":
                    return null;
                case "android.provider.Settings$Secure.getString":
                    return Arg(args, 1) == "android_id" ? DeviceId() : null;
                case "com.google.android.gms.ads.identifier.AdvertisingIdClient.getAdvertisingIdInfo":
                    return new AndroidJavaObject("com.google.android.gms.ads.identifier.AdvertisingIdClient$Info");
                case "com.google.android.gms.ads.identifier.AdvertisingIdClient$Info.getId":
                    return new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(DeviceId()))).ToString();
                case "android.os.Environment.getExternalStorageState":
                    return "mounted";
                case "android.os.Environment.getExternalStorageDirectory":
                    AndroidJavaObject directory = new AndroidJavaObject("java.io.File");
                    directory.Value = Path.Combine(Application.persistentDataPath, "sdcard");
                    // The device's external storage holds its standard folders
                    Directory.CreateDirectory(Path.Combine((string)directory.Value, "Pictures"));
                    return directory;
                case "java.io.File.getAbsolutePath":
                    Directory.CreateDirectory((string)Value);
                    return Value;
                case "android.app.ActivityManager.getMyMemoryState":
                    ((AndroidJavaObject)args[0]).m_fields["pid"] = Environment.ProcessId;
                    return null;
                case "android.app.ActivityManager.getProcessMemoryInfo":
                    return new AndroidJavaObject("android.os.Debug$MemoryInfo[]");
                case "android.os.Debug$MemoryInfo.getTotalPss":
                    return (int)(Environment.WorkingSet >> 10);
                case "android.app.ActivityManager.getMemoryInfo":
                    GCMemoryInfo info = GC.GetGCMemoryInfo();
                    ((AndroidJavaObject)args[0]).m_fields["availMem"] = Math.Max(0L, info.TotalAvailableMemoryBytes - info.MemoryLoadBytes);
                    return null;
                case "java.util.Locale.getDefault":
                    return new AndroidJavaObject("java.util.Locale");
                case "java.util.Locale.getCountry":
                    return "US";
                case "java.util.Locale.getLanguage":
                    return "en";
                case "java.util.Locale.getDisplayLanguage":
                    return "English";
            }
            throw new InvalidOperationException("AndroidJavaObject stand-in: no answer for " + m_className + "." + methodName);
        }

        /// <summary>The device's ANDROID_ID: made once per data folder and kept there.</summary>
        private static string DeviceId()
        {
            string path = Path.Combine(Application.persistentDataPath, k_deviceIdFile);
            if (File.Exists(path))
            {
                return File.ReadAllText(path).Trim();
            }
            string id = Guid.NewGuid().ToString("N").Substring(0, 16);
            File.WriteAllText(path, id);
            return id;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    public static class AndroidJNIHelper
    {
        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array)
        {
            if (array == IntPtr.Zero)
            {
                return default(ArrayType);
            }
            throw new InvalidOperationException("AndroidJNIHelper stand-in: no JNI arrays on this device");
        }
    }
}
