/// <summary>
/// Lists the music clip identifiers; None is the default value, zero.
/// </summary>
public enum MusicClipNames
{
    None,
    FrontendMusic
}
