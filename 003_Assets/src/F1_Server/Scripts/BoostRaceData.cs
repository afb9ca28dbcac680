/*
 * Holds a boost's owned count, its per-stat modifiers and how many times it has been used; TryUse
 * both consumes a use and sets the active flag.
 */
using System;

public class BoostRaceData
{
    public bool IsActive { get; private set; }
    public int RemainingUses { get { return Owned - Used; } }
    public int Used { get; protected set; }

    public string Guid;
    public int Owned;

    public float OvertakeModifier;
    public float BlockModifier;
    public float GripModifier;
    public float SpeedModifier;
    public float CornersModifier;
    public float WetnessModifier;
    public float TyreUseModifier;
    public float FuelUseModifier;

    public bool TryUse()
    {
        // A call with uses left activates the boost and counts one use, while a call with none
        // left clears IsActive; with Owned 2, three calls return true, true, false.
        if (CanUse())
        {
            IsActive = true;
            Used++;
        }
        else if (IsActive)
        {
            IsActive = false;
        }
        return IsActive;
    }

    public bool CanUse()
    {
        return Used < Owned;
    }

    public override string ToString()
    {
        return string.Format("[{0}] {1} - [Overtake: {2}][Block: {3}][Grip: {4}][Speed: {5}][Corners: {6}][Wetness: {7}][TyreUse: {8}][FuelUse: {9}]", Owned, Guid, OvertakeModifier, BlockModifier, GripModifier, SpeedModifier, CornersModifier, WetnessModifier, TyreUseModifier, FuelUseModifier);
    }
}
