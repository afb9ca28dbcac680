public enum LimitToTypeListOptions
{
    SpecifiedOnly,
    SpecifiedAndDerived
}
