/*
 * Toggle field whose value is a MixedValue of bool and which can belong to a ToggleGroup; Set
 * takes the state and an optional callback.
 */
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Deets
{
    public interface IToggleFieldView : IFieldView<MixedValue<bool>>
    {
        ToggleGroup Group { get; set; }
        IToggleFieldView Set(bool isOn, Action<bool> onValueChanged = null);
    }
}
