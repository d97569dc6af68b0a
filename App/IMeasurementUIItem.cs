/*
 * A measurement UI label whose text is set by snap axis or by label.
 */
using UnityEngine;

public interface IMeasurementUIItem : IComponent {
    void SetText(SnapAxis axis, string text);
    void SetText(string label, string text);
}
