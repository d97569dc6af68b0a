/*
 * Defines the AR view event payloads and the payload for their visibility sets. Each payload
 * supplies a Feature, an EventType and an EventPath. IEventData.EventBaseKey joins the type and
 * path, for example "arview-v2/rename", and EventCallbacks uses that key to route an incoming
 * event to its handler. Some payloads derive from ArViewEventData. Others extend existing AR view
 * data types, so they implement IEventData directly and repeat the same three properties.
 * Visibility sets use their own type, so their "update" path gives a base key different from the
 * view's "arview-v2/update".
 */
using System.Collections.Generic;

public abstract class ArViewEventData : IEventData
{
	public static class Paths
	{
		public const string New = "new";
		public const string Update = "update";
		public const string Rename = "rename";
		public const string Status = "status";
		public const string Message = "message";
		public const string Deprecate = "deprecate";
		public const string Remove = "remove";
		/// <summary>
		/// Handlers match on the string "models_v2", not on the constant's name.
		/// </summary>
		public const string Models = "models_v2";
		public const string TimeInfo = "time";
	}

	/// <summary>
	/// Second segment of a built key ("project/arview-v2/object/path") and first segment of the
	/// base key.
	/// </summary>
	public const string Type = "arview-v2";

	public abstract string EventPath { get; }

	public virtual Feature Feature { get { return Features.ARViews; } }

	public string EventType { get { return Type; } }
}

/// <summary>
/// Already derives from ArViewCreate, so it cannot take its routing properties from
/// ArViewEventData. They must stay equal to ArViewEventData.Type and Paths.New by hand.
/// </summary>
public class ArViewCreateData : ArViewCreate, IEventData
{
	public Feature Feature { get { return Features.ARViews; } }
	public string EventType { get { return ArViewEventData.Type; } }
	public string EventPath { get { return ArViewEventData.Paths.New; } }

	public ArViewCreateData() { }
	public ArViewCreateData(ArViewCreate data) : base(data) { }
	/// <summary>
	/// Takes the creator, time and local flag from the event envelope, not from the JSON, so the
	/// received copy records who sent it and when.
	/// </summary>
	public void CaptureEventData(IEvent @event)
	{
		createUserId = @event.User;
		createTimestamp = @event.Timestamp;
		isLocal = @event.IsLocal;
	}
}

/// <summary>
/// Also a standalone IEventData implementation, under "arview-v2/update". The constructor takes any
/// ArViewUpdate.Base and leaves the conversion to V2 to its base.
/// </summary>
public class ArViewUpdateData : ArViewUpdate.V2, IEventData
{
	public ArViewUpdateData() { }
	public ArViewUpdateData(ArViewUpdate.Base data) : base(data) { }

	public Feature Feature { get { return Features.ARViews; } }
	public string EventType { get { return ArViewEventData.Type; } }
	public string EventPath { get { return ArViewEventData.Paths.Update; } }
}

/// <summary>
/// Only the new name travels; the view's id is in the event key.
/// </summary>
public class ArViewRenameData : ArViewEventData
{
	public string name;

	public ArViewRenameData() { }
	public ArViewRenameData(string name)
	{
		this.name = name;
	}

	public override string EventPath { get { return ArViewEventData.Paths.Rename; } }
}

public class ArViewStatusData : ArViewEventData
{
	public ArViewStatus status;

	public ArViewStatusData() { }
	public ArViewStatusData(ArViewStatus status)
	{
		this.status = status;
	}

	public override string EventPath { get { return ArViewEventData.Paths.Status; } }
}

public class ArViewMessageData : ArViewMessage, IEventData
{
	public ArViewMessageData() { }
	public ArViewMessageData(NotificationStatus status, string message) : base(status, message) { }

	public Feature Feature { get { return Features.ARViews; } }
	public string EventType { get { return ArViewEventData.Type; } }
	public string EventPath { get { return ArViewEventData.Paths.Message; } }
}

/// <summary>
/// The constructor stores the caller's list itself, so later changes to that list show in the
/// payload until it is serialized.
/// </summary>
public class ArViewModelsData : ArViewEventData
{
	public List<ArModel> models;

	public ArViewModelsData() { }
	public ArViewModelsData(List<ArModel> models)
	{
		this.models = models;
	}

	public override string EventPath { get { return ArViewEventData.Paths.Models; } }
}

public class ArViewTimeInfoData : ArViewTimeInfo, IEventData
{
	public Feature Feature { get { return Features.ARViews; } }

	public string EventType { get { return ArViewEventData.Type; } }

	public string EventPath { get { return ArViewEventData.Paths.TimeInfo; } }

	public ArViewTimeInfoData() { }
}

/// <summary>
/// Carries no fields; the path alone says what happened.
/// </summary>
public class ArViewDeprecateData : ArViewEventData
{
	public override string EventPath { get { return ArViewEventData.Paths.Deprecate; } }

	public ArViewDeprecateData() { }
}

public class ArViewRemoveData : ArViewEventData
{
	public override string EventPath { get { return ArViewEventData.Paths.Remove; } }

	public ArViewRemoveData() { }
}

/// <summary>
/// Separate type so that visibility-set updates route apart from AR view updates, which share the
/// "update" path.
/// </summary>
public abstract class ArViewVisibilitySetsEventData : IEventData
{
	public static class Paths
	{
		public const string Update = "update";
	}

	public const string Type = "arview-v2-visibilitysets";

	public abstract string EventPath { get; }

	public virtual Feature Feature { get { return Features.ARViews; } }

	public string EventType { get { return Type; } }
}

public class ArViewVisibilitySetsData : ArViewVisibilitySetsEventData
{
	public List<VisibilitySet> visibilitySets;

	public ArViewVisibilitySetsData() { }
	/// <summary>
	/// Takes only the visibility sets out of a full update, keeping the same list reference.
	/// </summary>
	public ArViewVisibilitySetsData(ArViewUpdate.Base data)
	{
		visibilitySets = data.VisibilitySets;
	}

	public override string EventPath { get { return ArViewVisibilitySetsEventData.Paths.Update; } }
}
