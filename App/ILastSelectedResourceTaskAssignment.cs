using VALVIDEX.Controller;

/// <summary>
/// The resource task assignment selected last.
/// </summary>
public interface ILastSelectedResourceTaskAssignment : ILastSelectedProxy<ResourceTaskAssignment>
{
}
