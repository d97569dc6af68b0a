/*
 * Each frame, rewrites a text label with debug details of a panel and of every dockable above it,
 * then adds a count of its tabs and a line for each tab with the content name and ID. In the
 * editor, Text and Panel are picked up from children and parents when unset.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace WinDocky
{
    public class PanelDebugDisplay : MonoBehaviour
    {
		/// <summary>
		/// One builder is shared by all instances and is emptied before and after each use, so
		/// nothing carries over between displays.
		/// </summary>
		private static readonly StringBuilder StringBuilder = new();
        [field: SerializeField] public TMP_Text Text { get; private set; }
        [field: SerializeField] public Panel Panel { get; private set; }

		protected virtual void OnValidate()
        {
            if (Text == null)
            {
                Text = GetComponentInChildren<TMP_Text>();
            }

            if (Panel == null)
            {
                Panel = GetComponentInParent<Panel>();
            }
        }

		protected virtual void Update()
        {
            if (Panel == null)
            {
                return;
            }

			StringBuilder.Length = 0;

			// Walks up from the panel through each Parent until null and writes one line of
			// details per level.
			for (var node = (IDockable)Panel; node != null; node = node.Parent)
			{
				if (StringBuilder.Length > 0)
				{
					StringBuilder.AppendLine();
				}

				StringBuilder.Append(node.GetDetails());
			}

			StringBuilder.AppendLine().AppendLine().Append("Tabs: ").Append(Panel.Tabs.Count);

			foreach (var tab in Panel.Tabs)
			{
				StringBuilder.AppendLine().Append(" - ").Append(tab.Content.name).Append(" - ").Append(tab.Content.ID);
			}

			Text.text = StringBuilder.ToString();

			StringBuilder.Length = 0;
		}
    }
}
