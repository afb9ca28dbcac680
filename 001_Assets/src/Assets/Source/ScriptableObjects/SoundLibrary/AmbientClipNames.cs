public enum AmbientClipNames
{
    None
}
