using UnityEngine;

/// <summary>
/// The tips shown on the project loading screen, one picked at random each time.
/// </summary>
public class ProjectLoadingScreenTips : IProjectLoadingScreenTips
{
    private static readonly string[] Tips =
    {
        "Link BIM elements to programme tasks to see the build sequence play out over time.",
        "Save a view state to come back to the same camera, visibility and time later.",
        "Use selection and visibility sets to focus on one part of the model.",
        "Work zones group the site into areas that tasks can be planned against.",
    };

    public string GetRandomTip() => Tips[Random.Range(0, Tips.Length)];
}
