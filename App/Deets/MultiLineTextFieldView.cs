/*
 * Joins strings into one text Value. Each argument is split on newline characters, and pieces
 * longer than MaxBodyLength are cut and end in "...". Null or no arguments set Value to null.
 */
using System;
using System.Text;
using UnityEngine;

namespace Deets
{
	public class MultiLineTextFieldView : TextFieldView, IMultiLineTextFieldView
	{
		public static readonly char[] NewLineChars = Environment.NewLine.ToCharArray();
		[field:SerializeField] public int MaxBodyLength { get; private set; } = 150;

		public IMultiLineTextFieldView Set(params string[] lines)
		{
			if (lines == null || lines.Length == 0)
			{
				Value = null;
				return this;
			}
			
			var text = ObjectPool.AcquireStringBuilder();
			foreach (var line in lines)
			{
				AppendText(line, text);
			}
			Value = ObjectPool.ReleaseToString(text);
			return this;
		}

		private void AppendText(string value, StringBuilder text)
		{
			if (string.IsNullOrEmpty(value))
			{
				// An empty argument adds a line break, so Set("a", "", "b") yields "a", a blank
				// line, then "b".
				text.AppendLine();
				return;
			}
			
			// The split is on each character of Environment.NewLine, and empty entries are
			// removed, so blank lines inside one argument disappear.
			var split = value.Split(NewLineChars, StringSplitOptions.RemoveEmptyEntries);
			if (split.Length == 0)
			{
				text.AppendLine();
				return;
			}
			
			for (int i = 0; i < split.Length; i++)
			{
				// The separator goes before every piece except the first in the whole text, so
				// there is no leading line break.
				if (text.Length > 0)
				{
					text.AppendLine();
				}
				
				var piece = split[i];
				if (piece.Length <= MaxBodyLength)
				{
					text.Append(piece);
				}
				else
				{
					// With the default of 150, a 200-character piece becomes its first 150
					// characters plus "...", 153 characters in total.
					text.Append(piece.Substring(0, MaxBodyLength));
					text.Append("...");
				}
			}
		}
	}
}
