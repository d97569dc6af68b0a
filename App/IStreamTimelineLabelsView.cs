/// <summary>
/// Gives a normalized position for a row index in the labels view.
/// </summary>
public interface IStreamTimelineLabelsView
{
	float GetNormalizedRowPosition(int rowIndex);
}
