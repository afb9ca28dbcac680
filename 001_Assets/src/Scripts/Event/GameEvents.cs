using System;

/// <summary>
/// When defining an enum type that should be surfaced in string lists in events, flag it
/// so that the editor picks it up.
/// </summary>
public class GameEventEnumAttribute : Attribute
{
	/// <summary>
	/// There is no AttributeUsage, so this can be placed on any target.
	/// </summary>
	public GameEventEnumAttribute()
	{
	}

}
