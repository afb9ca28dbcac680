using UnityEngine;

/// <summary>
/// Instead of using strings to identify which events to link to, use this attr on an enum property and select
/// what you want in the editor.
/// </summary>
public class EventReactionAttribute : PropertyAttribute
{
	public string typeMember;

	public EventReactionAttribute()
	{
		typeMember = null;
	}

	public EventReactionAttribute(string _typeMember)
	{
		typeMember = _typeMember;
	}
}



/// <summary>
/// Marker only. It carries no data.
/// </summary>
public class TestEventInEditorAttribute : PropertyAttribute
{
	public TestEventInEditorAttribute()
	{
	}
}
