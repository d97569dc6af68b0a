/*
 * Edits a vector as a single text field of components separated by the current culture's group
 * separator. At end of edit the text is parsed into Value. While the component is enabled, changes
 * to Value rewrite the text without raising change events. Numbers show with at most two decimals,
 * and NaN shows as ~.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

public class VectorInputField : MonoBehaviour
{
    public static string GroupSeparator => CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
    public static string DecimalSeparator => CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

    // this is a reusable static string builder to reduce memory allocations
    private static readonly System.Text.StringBuilder StringBuilder = new System.Text.StringBuilder();

    [field: SerializeField] public TMP_InputField InputField { get; private set; }

    [field: SerializeField] public int Dimensions { get; private set; } = 3;

    public readonly EventfulValue<VbVector3d> Value = new EventfulValue<VbVector3d>();

    public bool Interactable
    {
        get => InputField.interactable;
        set => InputField.SetInteractable(value);
    }

    protected virtual void Awake()
    {
        InputField.onEndEdit.AddListener(OnInputFieldChanged);
    }

    protected virtual void OnEnable()
    {
        Value.InvokeAndRegisterOnValueChangedTo(OnValueChanged);
    }

    protected virtual void OnDisable()
    {
        Value.OnValueChangedTo -= OnValueChanged;
    }

    private void OnInputFieldChanged(string text)
    {
        // Parsing starts from the current value, so components that are missing or fail to parse
        // keep their old numbers. With a comma separator, "1, x" on (5, 6, 7) gives (1, 6, 7).
        var result = Value.Value;

        var groupSeparator = GroupSeparator;

        int start = 0;
        for (int i = 0; i < Dimensions; i++)
        {
            if (start >= text.Length)
                break;

            // find substring up to next separator
            int group_sep = text.IndexOf(groupSeparator, start);

            if (group_sep < 0)
                group_sep = text.Length;

            int length = group_sep - start;
            // Two separators in a row end parsing and leave the later components unchanged.
            if (length <= 0)
                break;

            if (double.TryParse(text.Substring(start, length).Trim(), out var value))
                result[i] = value;

            start = group_sep + groupSeparator.Length;
        }

        Value.Value = result;
    }

    private void OnValueChanged(VbVector3d value)
    {
        StringBuilder.Length = 0;

        for (int i = 0; i < Dimensions; i++)
        {
            if (i > 0)
            {
                StringBuilder.Append(GroupSeparator);
                // A space follows each separator, and parsing strips it again with Trim.
                StringBuilder.Append(" ");
            }

            StringBuilder.Append(ToDisplayString(value[i]));
        }

        InputField.SetTextWithoutNotify(StringBuilder.ToString());
    }

    private static string ToDisplayString(double value)
    {
        // "~" does not parse as a number, so a NaN component shown this way stays NaN when the
        // text is submitted unchanged.
        if (double.IsNaN(value))
            return "~";

        return value.ToString("0.##");
    }

    public void HideText()
    {
        InputField.SetTextWithoutNotify(null);
    }
}
