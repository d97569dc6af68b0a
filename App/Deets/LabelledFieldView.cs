/*
 * Hosts a single field view under FieldParent, next to an optional label and click button.
 * SetField destroys the previous field's GameObject, then reparents and stretches the new one. It
 * copies the new field's name and click action to the label and hands this label to the field. It
 * then recalculates the label and field widths. Passing null hides the field area and clears the
 * label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WinDocky;

namespace Deets
{
	public class LabelledFieldView : MonoBehaviour, ILabelledFieldView
	{
		[field: SerializeField] public TMP_InputField LabelText { get; private set; }
		[field: SerializeField] public GameObject LabelRoot { get; private set; }
		[field: SerializeField] public Button Button { get; private set; }
		[field: SerializeField] public Transform FieldParent { get; private set; }
		[field: SerializeField] public Behaviour Background { get; private set; }

		[field: SerializeField] public LayoutElement LabelLayout { get; private set; }
		[field: SerializeField] public LayoutElement FieldLayout { get; private set; }
		[field: SerializeField] public HorizontalLayoutGroup LabelHorizontalLayout { get; private set; }
		
		private const float LabelWidth = 0.4f;
		private const float FieldWidth = 0.6f;
		private const int Indent = 20;

		[field: SerializeField] public IFieldView Field { get; private set; }
		[field: SerializeField] public bool IsPrefab { get; private set; }

		public virtual string Text
		{
			get => LabelText == null ? null : LabelText.text;
			set
			{
				// A null or empty label hides LabelRoot.
				bool hasText = !string.IsNullOrEmpty(value);
	            if (LabelText != null)
	            {
		            LabelText.text = value;
	            }
	            if (LabelRoot != null)
	            {
		            LabelRoot.SetActive(hasText);
	            }
			}
		}
		
		public virtual bool ShowBackground
		{
			get => Background != null && Background.enabled;
			set
			{
				if (Background != null)
				{
					Background.enabled = value;
				}
			}
		}

		public void SetField(IFieldView field)
		{
			// Setting the same field again changes nothing, except that null over null still
			// clears, so a view that never had a field hides its field area.
			if (Field == field)
			{
				if (field == null)
				{
					ClearField();
				}
				return;
			}

			if (Field != null)
			{
				// The replaced field's GameObject is destroyed, so the view owns whatever it
				// hosts.
				Destroy(Field.gameObject);	
			}

			Field = field;
			if (Field != null)
			{
				FieldParent.parent.gameObject.SetActive(true);
				var fieldTran = (RectTransform)Field.transform;
				fieldTran.SetParent(FieldParent, false);
				fieldTran.SetStretched();
				// The field's name is copied when it is non-empty, or when the label still reads
				// "Text". In that second case even an empty name replaces it, which hides the
				// label.
				if (!string.IsNullOrEmpty(Field.Field.Name) || Text == "Text")
				{
					Text = Field.Field.Name;
				}
				
				// The label button is enabled only if the field supplies a click action.
				Set(field.Field.OnClick);
				Field.SetLabel(this);
			}
			else
			{
				ClearField();
			}
			
			SetLabelSize();
		}

		private void ClearField()
		{
			FieldParent.parent.gameObject.SetActive(false);
			Text = null;
		}

		/// <summary>
		/// With no field, the layout group is enabled unless this is a prefab, and widths split 0.4
		/// to 0.6. With a field, StretchLabel enables the group and gives the label all flexible
		/// width (1 against 0). Otherwise the group is disabled and the split is 0.4 to 0.6.
		/// </summary>
		private void SetLabelSize()
		{
			if (LabelHorizontalLayout == null)
			{
				return;
			}
			
			if (Field == null)
			{
				LabelHorizontalLayout.enabled = !IsPrefab;
				LabelLayout.flexibleWidth = LabelWidth;
				FieldLayout.flexibleWidth = FieldWidth;
				
				return;
			}
			
			LabelHorizontalLayout.enabled = Field.StretchLabel;
			LabelLayout.flexibleWidth = Field.StretchLabel ? 1f : LabelWidth;
			FieldLayout.flexibleWidth = Field.StretchLabel ? 0f : FieldWidth;
		}

		public void Set(string text, UnityAction onClick)
		{
			Text = text;
			Set(onClick);
		}
		
		public void Set(UnityAction onClick)
		{
			if (Button == null)
			{
				return;
			}
			
			Button.onClick.SetListener(onClick);
			// Disabling the component stops clicks on the label when there is no action.
			Button.enabled = onClick != null;
		}

		public void IndentLabel(int level = 1)
		{
			if (TryGetComponent(out HorizontalLayoutGroup layoutGroup))
			{
				// Level 0 pads by 10, and any other level pads 20 per level, so level 2 gives 40.
				// OutdentLabel uses the same formula.
				layoutGroup.padding.left = level == 0 ? 10 : Indent * level;
			}
		}
		
		public void OutdentLabel(int level = 1)
		{
			if (TryGetComponent(out HorizontalLayoutGroup layoutGroup))
			{
				layoutGroup.padding.left = level == 0 ? 10 : Indent * level;
			}
		}
	}
}
