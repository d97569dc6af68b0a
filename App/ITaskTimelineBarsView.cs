/// <summary>
/// Gives a normalized position for a row index in the bars view.
/// </summary>
public interface ITaskTimelineBarsView
{
	float GetNormalizedRowPosition(int rowIndex);
}
