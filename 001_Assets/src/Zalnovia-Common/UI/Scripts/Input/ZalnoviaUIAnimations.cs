/// <summary>
/// Shared UI animation timings, in seconds.
/// </summary>
public static class ZalnoviaUIAnimations
{
    public const float FadeInDuration_0_25 = 0.25f;
}
