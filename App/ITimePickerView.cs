/// <summary>
/// Time popup with an am flag, hours and minutes, shown with an accept callback.
/// </summary>
public interface ITimePickerView : IPopup
{
	bool Am { get; set; }
	int Hours { get; set; }
	int Minutes { get; set; }

	void Show(TimePickerView.TimePickedDelegate onAccept);
}
