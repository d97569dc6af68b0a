/*
 * Writes numbers into the required TMP input field. Floats show at most two decimals, so 3.14159
 * becomes "3.14".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_InputField))]
public class SetTMPInputFieldValue : SetUIValue<TMP_InputField>
{
    public void SetText(int val) => UiElement.text = val.ToString();
    public void SetText(float val) => UiElement.text = val.ToString("0.##");
}
