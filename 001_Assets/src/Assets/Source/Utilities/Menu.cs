/// <summary>
/// Holds constant menu names and orders, with one nested class per entry. Each Name joins a shared
/// private prefix ending in a slash with a label, so every entry falls under one path segment.
/// Order values run from 1 to 5; C# has no octal literals, so the leading zeros change nothing.
/// </summary>
public static class Menu
{
    private const string Prefix = "CyneLin/";

    public static class CarVariantEditorGui
    {
        public const string Name = Prefix + "Advanced car variant editing";
        public const int Order = 01;
    }

    public static class ImportCar
    {
        public const string Name = Prefix + "Import car from Race Kings";
        public const int Order = 02;
    }

    public static class LogTopics
    {
        public const string Name = Prefix + "Log topics";
        public const int Order = 03;
    }

    public static class ShaderLods
    {
        public const string Name = Prefix + "Shader LODs";
        public const int Order = 04;
    }

    public static class ScriptableObjectCreator
    {
        public const string Name = Prefix + "ScriptableObject creator";
        public const int Order = 05;
    }
}
