/*
 * Publishing states of an AR view; Description attributes supply display labels for three of them.
 */
using System.ComponentModel;

public enum ArViewStatus
{
	Draft,
	Publishing,
	[Description("Published")]
	PublishSuccess,
	[Description("Publish Failed")]
	PublishFailure,
	[Description("Prototype Published Success")]
	PrototypePublishSuccess
}
