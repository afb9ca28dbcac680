/// <summary>
/// Empty base type; ZalnoviaScreenBase&lt;T&gt; casts the RefreshContent payload to a subclass of
/// it.
/// </summary>
public class ZalnoviaScreenData
{
}
