using System;

/// <summary>
/// A keyframe of Live As-Built data.
///
/// Contains:
/// <list type="bullet">
/// <item><seealso cref="DateTime"/>, calculated from unix time</item>
/// <item><seealso cref="ProjectTime"/></item>
/// </list>
/// </summary>
public class ProjectTimeKeyFrame : KeyFrame<ProjectTimeKeyFrame> {
    /// <summary>
    /// The project time this frame reports. It is kept apart from the keyframe's own time, which
    /// goes to the base constructor.
    /// </summary>
    public DateTime ProjectTime;

    public ProjectTimeKeyFrame() {
    }

    public ProjectTimeKeyFrame(DateTime dateTime, DateTime projectTime) : base(dateTime) {
        ProjectTime = projectTime;
    }

    public ProjectTimeKeyFrame(ProjectTimeKeyFrame copy) : base(copy) {
        ProjectTime = copy.ProjectTime;
    }

    public override ProjectTimeKeyFrame Copy() => new(this);

    public override void UpdateFrom(ProjectTimeKeyFrame update) {
        // Takes only the project time. The keyframe's own time stays as it was.
        ProjectTime = update.ProjectTime;
    }
}
