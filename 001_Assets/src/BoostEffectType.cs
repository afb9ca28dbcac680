public enum BoostEffectType
{
    None,
    Overtake,
    Block,
    Grip,
    Speed,
    Corners,
    Wetness,
    TyreUse,
    FuelUse,
}
