using System;

/// <summary>
/// Display options for streamed objects, kept in local preferences. PathRangeIndex and PathRange
/// follow each other.
/// </summary>
public class StreamObjectSettings : IStreamObjectSettings, IDisposable
{
	private const string PrefKeyPrefix = "StreamObjectSettings.";

	public EventfulValue<bool> IconsVisible { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(IconsVisible), true);
	public EventfulValue<bool> LabelsVisible { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(LabelsVisible), true);
	public EventfulValue<bool> AlarmsVisible { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(AlarmsVisible), true);
	public EventfulValue<bool> PathsVisible { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(PathsVisible), true);
	public EventfulValue<int> PathRangeIndex { get; }
	public EventfulValue<InstrumentPathRange> PathRange { get; } = LocalPrefs.Enum<InstrumentPathRange>.Get(PrefKeyPrefix + nameof(PathRange), InstrumentPathRange.TimelineBounds);

	public StreamObjectSettings()
	{
		PathRangeIndex = new EventfulValue<int>((int)PathRange.Value);
		PathRangeIndex.OnValueChangedTo += OnPathRangeIndexChanged;
		PathRange.OnValueChangedTo += OnPathRangeChanged;
	}

	/// <summary>
	/// The preferences outlive the scene, so the handlers are taken off them.
	/// </summary>
	public void Dispose()
	{
		PathRange.OnValueChangedTo -= OnPathRangeChanged;
	}

	private void OnPathRangeIndexChanged(int index) => PathRange.Value = (InstrumentPathRange)index;

	private void OnPathRangeChanged(InstrumentPathRange range) => PathRangeIndex.Value = (int)range;
}
