/*
 * Pairs a programme's unique id with a timeline moment stored as text, and builds one only when
 * that moment falls within the programme's span.
 */
using System;
using VALVIDEX.Controller;

public class ProgrammeTimeReference
{
	public readonly string ProgrammeGuid;
	public readonly string DateTime;

	public ProgrammeTimeReference(string programmeGuid, string dateTime)
	{
		ProgrammeGuid = programmeGuid;
		DateTime = dateTime;
	}

	public static ProgrammeTimeReference CreateReference(Programme programme, DateTime timelineDate)
	{
		// Both bounds are inclusive, and a null programme also gives null.
		if (programme == null || timelineDate < programme.StartDateTime || timelineDate > programme.FinishDateTime) return null;

		return new ProgrammeTimeReference(
			programme.UniqueId,
			timelineDate.ToString()
		);
	}
}
