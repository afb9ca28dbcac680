// Stands in for Unity's engine API: UnityEngine.Profiling.Profiler; memory figures from the .NET runtime.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetRuntimeMemorySizeLong(Object o)
        {
            if (!o)
            {
                return 0;
            }
            if (o is TextAsset text)
            {
                return text.text.Length * 2L;
            }
            return IntPtr.Size * 4L;
        }

        public static long GetTotalAllocatedMemoryLong()
        {
            return GC.GetTotalMemory(false);
        }
    }
}
