/// <summary>
/// Used to maintain a constant, reserved distance when drawing, even when user
/// input changes the distance for a specific placement and afterwards defaults back to
/// the default distance for the reserved position.
/// </summary>
public class ToolInputDistance
{
    /// <summary>
    /// The first call creates the instance through the ref argument; later calls only change
    /// CurrentDistance and keep the same instance.
    /// </summary>
    public static void CreateOrUpdate(ref ToolInputDistance inputDistance, float distance)
    {
        if (inputDistance == null)
        {
            // Create new
            inputDistance = new ToolInputDistance(distance);
        }
        else
        {
            // Update existing
            inputDistance.CurrentDistance = distance;
        }
    }

    public float CurrentDistance { get; set; }

    private ToolInputDistance(float currentDistance)
    {
        CurrentDistance = currentDistance;
    }
}
