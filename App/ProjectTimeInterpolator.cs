/// <summary>
/// Lerps project time by ticks, so t=0.5 gives the midpoint. The result's DateTime is left default.
/// </summary>
public class ProjectTimeInterpolator : IInterpolator<ProjectTimeKeyFrame> {
    public ProjectTimeKeyFrame InterpolateFrames(ProjectTimeKeyFrame start, ProjectTimeKeyFrame end, double t) {
        var time = DateTimePeriod.Lerp(start.ProjectTime, end.ProjectTime, t);
        return new ProjectTimeKeyFrame(default, time);
    }
}
