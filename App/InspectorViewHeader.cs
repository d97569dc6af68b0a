/*
 * Fills the inspector header with the name and type of the current selection. With no targets it
 * shows NothingSelectedMessage and hides the type row. With one target it shows that selectable's
 * name and type. With several it shows a count, such as "3 Objects Selected" for three targets,
 * and the type text produced by a MixedValue built from all of their types. Any exception thrown
 * by a name or type getter is logged, and the exception's type name is shown in place of the
 * value.
 */
using System;
using Deets;
using TMPro;
using UnityEngine;

public class InspectorViewHeader : MonoBehaviour
{
    [field: SerializeField] public string NothingSelectedMessage { get; private set; } = "Nothing Selected";
    [field: SerializeField] public GameObject NameInputRoot { get; private set; }
    [field: SerializeField] public GameObject NameDisplayRoot { get; private set; }
    [field: SerializeField] public GameObject TypeRoot { get; private set; }

    [field: SerializeField] public InputFieldView NameInputField { get; private set; }
    [field: SerializeField] public TMPro.TMP_InputField NameDisplayField { get; private set; }
    [field: SerializeField] public TMP_Text TypeText { get; private set; }

    public void SetTargets(System.Collections.Generic.List<object> targets)
    {
        // GetDetails sets canRename to false on every path, so the display root is shown and the
        // input root is hidden.
        GetDetails(targets, out string name, out string type, out var canRename);

        NameInputField.Text = name;
        NameDisplayField.text = name;
        TypeText.text = type;

        NameInputRoot.SetActive(canRename);
        NameDisplayRoot.SetActive(!canRename);
        // Only the empty selection produces a null type, so the type row is hidden only in that
        // case.
        TypeRoot.SetActive(type != null);
    }

    private void GetDetails(System.Collections.Generic.List<object> targets, out string name, out string type, out bool canRename)
    {
        canRename = false;
        if (targets.Count == 0)
        {
            name = NothingSelectedMessage;
            type = null;
            return;
        }
        if (targets.Count == 1)
        {
            var t = (ISelectable)targets[0];
            try
            {
                name = t.SelectableName;
            }
            catch (Exception e)
            {
                name = e.GetType().Name;
                Debug.LogException(e, this);
            }
            try
            {
                type = t.SelectableType;
            }
            catch (Exception e)
            {
                type = e.GetType().Name;
                Debug.LogException(e, this);
            }
        }
        else
        {
            try
            {
                name = string.Format("{0} Objects Selected", targets.Count);
            }
            catch (Exception e)
            {
                name = e.GetType().Name;
                Debug.LogException(e, this);
            }
            try
            {
                // Feeds every target's type into one MixedValue, so the text for differing types
                // depends on MixedValue's ToString.
                var mixed = new MixedValue<string>();
                foreach (var target in targets)
                {
                    mixed.SetValue(((ISelectable)target).SelectableType);
                }
                type = mixed.ToString();
            }
            catch (Exception e)
            {
                type = e.GetType().Name;
                Debug.LogException(e, this);
            }
        }
    }
}
