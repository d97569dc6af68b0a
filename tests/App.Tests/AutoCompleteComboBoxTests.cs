/*
 * Builds a combo box on a bare object with three options, types "cal" so only Electrical and
 * Mechanical match, then clicks Mechanical's list item and checks that its text lands in the main
 * input.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class AutoCompleteComboBoxTests
{
    [Fact]
    public void ComboBox_FiltersItsOptionsAsTextIsTyped_AndWritesThePickIntoMainInput()
    {
        var gameObject = new GameObject("Discipline", typeof(RectTransform));
        var comboBox = gameObject.AddComponent<AutoCompleteComboBoxVALVIDEX>();
        comboBox.SetAvailableOptions(new List<string> { "Electrical", "Mechanical", "Structural" });

        comboBox.MainInput.SimulateTyping("cal");
        // Option rows are the buttons named with an "Item " prefix; their shown text is read from
        // each row's Text child.
        var shown = gameObject.GetComponentsInChildren<Button>()
            .Where(b => b.name.StartsWith("Item ")).Select(b => b.transform.Find("Text").GetComponent<TMPro.TMP_Text>().text).ToList();
        // Sorted first, so only which options are shown is checked, not their order.
        Assert.Equal(new[] { "Electrical", "Mechanical" }, shown.OrderBy(s => s));

        EventSystem.Ensure().Click(gameObject.GetComponentsInChildren<Button>().First(b => b.name.EndsWith("Mechanical")).gameObject);

        Assert.Equal("Mechanical", comboBox.MainInput.text);
        // Destroyed at once so the combo box does not remain in the scene for later tests.
        Object.DestroyImmediate(gameObject);
    }
}
