/// <summary>
/// Observable toggles for stream object icons, labels, alarms and paths, plus the path range held
/// both as an index and as an enum value.
/// </summary>
public interface IStreamObjectSettings
{
	EventfulValue<bool> IconsVisible { get; }
	EventfulValue<bool> LabelsVisible { get; }
	EventfulValue<bool> AlarmsVisible { get; }
	EventfulValue<bool> PathsVisible { get; }
	EventfulValue<int> PathRangeIndex { get; }
	EventfulValue<InstrumentPathRange> PathRange { get; }
}
