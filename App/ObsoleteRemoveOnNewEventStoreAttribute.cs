using System;
/// <summary>
/// Marks methods and properties to be removed on the release of the event storage change
/// </summary>
public class ObsoleteRemoveOnNewEventStoreAttribute : Attribute
{
	/// <summary>
	/// The reason argument is accepted but not stored; the attribute only marks code.
	/// </summary>
	public ObsoleteRemoveOnNewEventStoreAttribute(string reason)
	{
	}
} 
