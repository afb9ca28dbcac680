/*
 * Declares three marker attributes for properties and fields; the save manager skips members
 * marked Deleted and registers each Renamed member under both its current and old names.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class DeletedAttribute : Attribute
{
	private string m_fieldName;

	public DeletedAttribute(string fieldName)
	{
		m_fieldName = fieldName;
	}

	public String FieldName
	{
		get { return m_fieldName; }
	}
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class ConflictDataAttribute : Attribute
{
	public ConflictDataAttribute() { }
}


[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class RenamedAttribute : Attribute
{
	private string m_oldName;

	/// <summary>
	/// The old name becomes a second member key, so it must not match any other member's name.
	/// </summary>
	public RenamedAttribute(string oldName)
	{
		m_oldName = oldName;
	}

	public String OldName
	{
		get { return m_oldName; }
	}
}
