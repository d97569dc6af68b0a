using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace LocalisationUnits
{
	/// <summary>
	/// An input field for a distance: it shows metres in the user's units and reads what is typed
	/// (a number in those units, with or without its suffix) back as metres.
	/// </summary>
	public class Units_InputField : MonoBehaviour
	{
		[field: SerializeField] public TMP_InputField Input { get; private set; }

		public readonly UnityEvent<double> onValueChanged = new UnityEvent<double>();
		public readonly UnityEvent<double> onEndEdit = new UnityEvent<double>();
		public readonly UnityEvent<double> onSubmit = new UnityEvent<double>();

		private double _metres;
		private IEventfulValue<MixedValue<double>> _bound;

		public double metres
		{
			get => _metres;
			set
			{
				SetMetresWithoutNotify(value);
				onValueChanged.Invoke(_metres);
			}
		}

		public void SetMetresWithoutNotify(double value)
		{
			_metres = value;
			Input.SetTextWithoutNotify(double.IsNaN(value) ? string.Empty : Displaying.DisplayDistance(value));
		}

		protected virtual void Awake()
		{
			Input.onValueChanged.AddListener(text => { if (TryParseMetres(text, out var value)) { _metres = value; onValueChanged.Invoke(value); } });
			Input.onEndEdit.AddListener(_ => onEndEdit.Invoke(_metres));
			Input.onSubmit.AddListener(_ => onSubmit.Invoke(_metres));
		}

		/// <summary>
		/// Reads a number in the user's units; a trailing unit suffix is ignored.
		/// </summary>
		public static bool TryParseMetres(string text, out double metres)
		{
			var number = (text ?? string.Empty).Trim().TrimEnd('m', 'f', 't', 'i', 'n', ' ');
			if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
			{
				metres = LocalisationPrefs.ToMeters(value);
				return true;
			}
			metres = double.NaN;
			return false;
		}

		/// <summary>
		/// Shows the value and writes edits back to it, on every change or only when editing ends.
		/// </summary>
		public void Bind(IEventfulValue<MixedValue<double>> value, bool useOnEndEdit)
		{
			UnBind(_bound);
			_bound = value;
			value.InvokeAndRegisterOnValueChangedTo(SetMixedWithoutNotify);
			(useOnEndEdit ? onEndEdit : onValueChanged).AddListener(SetBound);
		}

		public void UnBind(IEventfulValue<MixedValue<double>> value)
		{
			if (value == null || value != _bound) return;
			value.OnValueChangedTo -= SetMixedWithoutNotify;
			onEndEdit.RemoveListener(SetBound);
			onValueChanged.RemoveListener(SetBound);
			_bound = null;
		}

		private void SetBound(double value) => _bound?.SetSingleValue(value);

		/// <summary>
		/// A mixed or empty value shows as an empty field.
		/// </summary>
		private void SetMixedWithoutNotify(MixedValue<double> value) => SetMetresWithoutNotify(value.TryGetValue(out var metres) ? metres : double.NaN);
	}
}
