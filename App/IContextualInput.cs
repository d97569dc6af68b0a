/*
 * Contract for a numeric entry box, where a NaN Value means empty.
 */
using System;

public interface IContextualInput
{
    bool HasValue => !double.IsNaN(Value);
    double Value { get; }

    void Activate(Action<double> onSubmit);
    void Deactivate();
    void Clear();

    void SetMetresWithoutNotify(double metres);
}
