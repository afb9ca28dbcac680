/*
 * Three track-wetness levels, Dry to Wet, stored in one byte.
 */
namespace QuaroLia
{
    using Newtonsoft.Json;

    public enum AITrackWetness : byte
    {
        Dry,
        Damp,
        Wet,
    }
}
