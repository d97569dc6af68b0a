/*
 * Declares setting, adding and clearing string values; each added value returns a TBInputLabel.
 */
using UnityEngine;

public interface ITBNodeItemMultiValue : IComponent, IHasTransform
{
    void SetValues(params string[] values);

    TBInputLabel AddValue(string value);

    void ClearValues();
}
