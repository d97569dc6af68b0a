/*
 * Input field whose value is InputFieldData, with a read-write Text string.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Deets
{
    public interface IInputFieldView : IFieldView<InputFieldData>
    {
        string Text { get; set; }
    }
}
