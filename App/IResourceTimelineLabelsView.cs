/// <summary>
/// Gives a row's normalized position from its row index.
/// </summary>
public interface IResourceTimelineLabelsView
{
    float GetNormalizedRowPosition(int rowIndex);
}
