/*
 * Surface kinds under a wheel: dry, damp or wet track, gravel and grass.
 */
namespace QuaroLia
{
    using UnityEngineNetStandard;

    public enum WheelSurface : byte
    {
        TrackDry,
        TrackDamp,
        TrackWet,
        Gravel,
        Grass,
    }
}
