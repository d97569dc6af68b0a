/*
 * Plane sectioning tool that scales with camera distance and field of view and slides along its
 * own normal.
 */
using UnityEngine;

public class SectioningPlane : SectioningTool, ISectioningPlane
{
    private float FixedSize => 0.0005f;

    public override string SelectableName => "Sectioning Plane";

    public void Scale(Camera camera)
    {
        var dis = (camera.transform.position - transform.position).magnitude;
        // For example, 10 units away at a 60° field of view gives 10 × 0.0005 × 60 = 0.3 uniform
        // scale.
        var scale = dis * FixedSize * camera.fieldOfView;
        transform.localScale = Vector3.one * scale;
    }

    public void SetTranslation(float dis)
    {
        transform.Translate(Vector3.up * dis, Space.Self);
    }
}
