using System.IO;

public static class ZalnoviaSystem
{
    public static bool FileExists(string sPath)
    {
        return File.Exists(sPath);
    }

    public static long FileGetSize(string sPath)
    {
        return new FileInfo(sPath).Length;
    }

    public static string FileReadAllText(string sPath)
    {
        return File.ReadAllText(sPath);
    }

    public static void FileWriteAllText(string sPath, string sText)
    {
        File.WriteAllText(sPath, sText);
    }

    public static byte[] FileReadAllBytes(string sPath)
    {
        return File.ReadAllBytes(sPath);
    }

    public static void FileWriteAllBytes(string sPath, byte[] bytes)
    {
        File.WriteAllBytes(sPath, bytes);
    }
}
